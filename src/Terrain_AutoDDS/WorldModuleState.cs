// The steps of WorldModule.Update's state machine (init, then the tile streaming loop) and of the WorldCacheManager calls it runs.
namespace Terrain_AutoDDS
{
    public enum WorldModuleState
    {
        NotInitialized,
        Initializing,
        BaseInitLaunched,
        WaitingForBaseInit,
        BaseInitialized,
        CacheInitLaunched,
        WaitingForCacheInit,
        CacheInitialized,
        GPUBuffertsInitialized,
        JustInitialized,
        NodeListJustComputed,
        ReadyToRequest,
        ThreadsReady,
        ThreadsLaunched,
        WaitingForRequestedData,
        RequestedDataRetrieved,
        TexturesReady,
        MeshDataJustUpdated,
        GPUBuffertsJustSet,
        CacheSizeError,
        CacheDataTrimmed
    }
}
