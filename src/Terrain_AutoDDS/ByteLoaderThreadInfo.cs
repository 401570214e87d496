// Record of one tile loader thread (heightmaps or imagery); WorldCacheManager creates one of each and keeps nothing in them.
namespace Terrain_AutoDDS
{
    public class ByteLoaderThreadInfo
    {
    }
}
