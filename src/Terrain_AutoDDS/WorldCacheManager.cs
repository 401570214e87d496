/*
 * Streams terrain tiles from disk into GPU texture arrays that hold a fixed number of slots. Each
 * tile has DDS imagery and a raw 16-bit heightmap. BuildStaticData first reads a packed summary
 * file into nodeStaticDataDict, which records which files exist per tile ident and where they are.
 * Each request cycle then calls PrepareRequests to map idents to slots and evict old ones,
 * PrepareThreads and LaunchThreads to read the files on thread-pool threads, and
 * WaitForRequestedData until threadCounter shows every read finished.
 * MakeTexturesFromRetrievedData then fills the dirty arrays in batches, and UpdateTextureArray
 * copies the written slots into the live arrays. The worker threads and the main thread share only
 * the two SyncDictionary byte stores and the locked threadCounter.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.IO;

namespace Terrain_AutoDDS {

    /// <summary>
    /// Each cached ident owns one slot index, used for the same layer in all four arrays. New data
    /// lands in the Dirty arrays first. The live arrays change only in UpdateTextureArray, which
    /// copies the slots listed in writtenIndices.
    /// </summary>
    public class WorldCacheManager
    {
        //Two double list for all the data in the CPU and in the GPU :
        // list of nodeIDs / list of textures
        public Texture2DArray rgbTextureArrayDirty;
        public Texture2DArray rgbTextureArray;

        public Texture2DArray heightmapTextureArrayDirty;
        public Texture2DArray heightmapTextureArray;

        /// <summary>
        /// Slots written into the dirty arrays since the last UpdateTextureArray. It can include
        /// slot 0, which UpdateTextureArray skips.
        /// </summary>
        public List<int> writtenIndices;

        /// <summary>
        /// Maps a tile ident to its slot. Tiles with no data on disk, or with no static record,
        /// share slot 0.
        /// </summary>
        public Dictionary<string, int> ident2texarrayMapper;

        /// <summary>
        /// Holds slots 1..textureArraySize-1 once BuildStaticData has run. Before that it is empty,
        /// so MapIdentToTexArrayIdx cannot hand out slots.
        /// </summary>
        private Queue<int> freeTexArrayIndices;

        public DDSInfoAndData ddsInfoAndData;

        public int mntSideSize;

        /// <summary>
        /// PrepareRequests keeps at most cacheSize-1 queued entries. That matches the
        /// textureArraySize-1 free slots while both stay at 512.
        /// </summary>
        private int textureArraySize = 512;
        public int cacheSize = 512;
        public float fpskept = 1f;
        private readonly object counterSyncLock = new object();
        public int maxTilesPerFrame = 20;
       
        //(cache) Queue to keep track of what has been written in cache
        // count is the same as texarray then
        private Queue<string> idCachedQueue;
        /// <summary>
        /// Idents of the current request, replaced in each PrepareRequests call. Eviction in
        /// PrepareRequests and TrimCachedData rotates these entries instead of dropping them.
        /// </summary>
        private HashSet<string> idUsedSet;

        /// <summary>
        /// Raw heightmap bytes for each cached ident. Each entry starts as dummyRawHeightmapBytes
        /// and is replaced when real heights are turned into textures.
        /// </summary>
        public Dictionary<string, byte[]> nodeStreamedElevationDataDict;
        // Two threads to load MNT and RGB from what's on disk 
        // No need to load more, as long as they are loaded to faster than the GPU actually needs them !

        //Dictionary to keep track of the bounds and the reqId for node i status in cache
        public SyncDictionary<string, NodeStaticData> nodeStaticDataDict; 

        public string minmaxfilepath;
        public Texture2D dummyRawHeightmapTex;
        public byte[] dummyRawHeightmapBytes;

        public Texture2D dummyRGBTex;

        /// <summary>
        /// Both byte stores are filled by thread-pool workers and read and emptied on the main
        /// thread in MakeTexturesFromRetrievedData.
        /// </summary>
        private SyncDictionary<string, byte[]> rgbRequestsSyncDict;
        private SyncDictionary<string, byte[]> hRequestsSyncDict;

        public List<string> requestedNodes;

        public string msg;
        public string dbg;

        public string strNbOfRequestedNodes;

        ByteLoaderThreadInfo threadInfoMNT;
        ByteLoaderThreadInfo threadInfoRGB;

        /// <summary>
        /// Two counts land here per requested node, one for its heights and one for its imagery. A
        /// count comes either at once from LaunchThreads for a missing file, or from the worker
        /// when its read ends.
        /// </summary>
        volatile int threadCounter = 0;

        string mntRootPath;
        string rgbRootPath;
        public bool isReady = false;
        
        string[] prefetchedArray;

        /// <summary>
        /// Staging textures reused for every tile: raw bytes go in here, then are copied into a
        /// slot of the dirty arrays.
        /// </summary>
        Texture2D textureMNT;
        Texture2D textureRGB;

        private int addedNodes;
        private int lastThreadIdxLaunched;
        public int lastProcessedNodeIdx;


        /// <summary>
        /// Loads the nodata DDS and raw heightmap as dummy tiles, sizes all arrays from them, and
        /// writes the dummies into slot 0 of the live arrays. BuildStaticData must run afterwards
        /// to fill the free slot queue and the static data.
        /// </summary>
        public WorldCacheManager(string summaryFilePath, string mnt, string rgb, string mntNodataFilePath, string rgbNodataFilePath)
        {
            mntRootPath = mnt;
            rgbRootPath = rgb;

            minmaxfilepath = summaryFilePath;

            idCachedQueue = new Queue<string>();
            idUsedSet = new HashSet<string>() ;

            nodeStreamedElevationDataDict = new Dictionary<string, byte[]>();
            nodeStaticDataDict = new SyncDictionary<string, NodeStaticData>(10);

            rgbRequestsSyncDict = new SyncDictionary<string, byte[]>(10);
            hRequestsSyncDict = new SyncDictionary<string, byte[]>(10);

            requestedNodes = new List<string>();
            freeTexArrayIndices = new Queue<int>();

            ddsInfoAndData = DDSHandler.ReadDDSInfoAndDataFromFile(rgbNodataFilePath);
            dummyRGBTex = new Texture2D(ddsInfoAndData.width,ddsInfoAndData.height, ddsInfoAndData.format, true);
            dummyRGBTex.wrapMode = TextureWrapMode.Clamp;
            dummyRGBTex.LoadRawTextureData(ddsInfoAndData.imageDataBytes);
            dummyRGBTex.Apply();

            dummyRawHeightmapBytes = File.ReadAllBytes(mntNodataFilePath);

            // The raw heightmap is square with 2 bytes per sample. For example, 131072 bytes gives
            // 65536 samples and a side of 256.
            mntSideSize = (int) Mathf.Sqrt(dummyRawHeightmapBytes.Length / 2);

            dummyRawHeightmapTex = new Texture2D(mntSideSize, mntSideSize, TextureFormat.R16, false);
            dummyRawHeightmapTex.filterMode = FilterMode.Point;
            dummyRawHeightmapTex.wrapMode = TextureWrapMode.Clamp;
            
            dummyRawHeightmapTex.LoadRawTextureData(dummyRawHeightmapBytes);
            dummyRawHeightmapTex.Apply();

            threadInfoMNT = new ByteLoaderThreadInfo();
            threadInfoRGB = new ByteLoaderThreadInfo();

            //GPU texture arrays data
            rgbTextureArray = new Texture2DArray(ddsInfoAndData.width, ddsInfoAndData.height, this.textureArraySize, ddsInfoAndData.format, true);
            rgbTextureArray.filterMode = FilterMode.Trilinear;
            rgbTextureArray.wrapMode = TextureWrapMode.Clamp;

            rgbTextureArrayDirty = new Texture2DArray(ddsInfoAndData.width, ddsInfoAndData.height, this.textureArraySize, ddsInfoAndData.format,  true);
            rgbTextureArrayDirty.filterMode = FilterMode.Trilinear;
            rgbTextureArrayDirty.wrapMode = TextureWrapMode.Clamp;

            heightmapTextureArray = new Texture2DArray(mntSideSize, mntSideSize, this.textureArraySize, TextureFormat.R16, false);
            heightmapTextureArray.filterMode = FilterMode.Point;
            heightmapTextureArray.wrapMode = TextureWrapMode.Clamp;

            heightmapTextureArrayDirty = new Texture2DArray(mntSideSize, mntSideSize, this.textureArraySize, TextureFormat.R16, false);
            heightmapTextureArrayDirty.filterMode = FilterMode.Point;
            heightmapTextureArrayDirty.wrapMode = TextureWrapMode.Clamp;
            
            writtenIndices = new List<int>();
            ident2texarrayMapper = new Dictionary<string, int>(textureArraySize);

            textureRGB = new Texture2D(ddsInfoAndData.width, ddsInfoAndData.height, ddsInfoAndData.format, true);
            textureRGB.filterMode = FilterMode.Trilinear;
            textureRGB.wrapMode = TextureWrapMode.Clamp;

            textureMNT = new Texture2D(mntSideSize, mntSideSize, TextureFormat.R16, false);
            
            // Copies every mip level of the dummy imagery into slot 0. The heightmap arrays have
            // no mips, so a single copy covers them.
            for(int mipIdx=0;mipIdx<dummyRGBTex.mipmapCount; mipIdx++) {
                Graphics.CopyTexture(dummyRGBTex, 0, mipIdx, rgbTextureArray, 0, mipIdx);
            }
            Graphics.CopyTexture(
              dummyRawHeightmapTex, 0, 0,
              heightmapTextureArray, 0, 0);
            
        }

        /// <summary>
        /// Coroutine that decodes the summary file in 8-byte records and yields every 10000 records
        /// to spread the work over frames. isReady is set only at the end, including when the file
        /// does not exist.
        /// </summary>
        public IEnumerator BuildStaticData() {
            // Slots 1..size-1 are free, one for each entry the cache keeps (at most cacheSize-1).
            // Slot 0 keeps the dummy tiles copied in the constructor, and tiles with neither
            // imagery nor heights map to it.
            for(int i=1;i<this.textureArraySize;i++) {
                freeTexArrayIndices.Enqueue(i);
            }

            // Build the Node static data using a binary file with
            // 2bits per quathode and after the MM directly
            // and no height data
            StringBuilder pathBuilderCommon = new StringBuilder("",40);

            StringBuilder identStrBuilder = new StringBuilder();
            
            uint lowMask = 3;
            
            int counter=0;
            if(File.Exists(minmaxfilepath)) {
                using(BinaryReader reader = new BinaryReader(File.Open(minmaxfilepath, FileMode.Open, FileAccess.Read)))  {
                    int byteRead = 0;
                    int length = (int)reader.BaseStream.Length;
                    while(byteRead < length) {    
                        counter++;
                        if(counter%10000 == 0) yield return null;   
                        byteRead += 8;
                        ulong bigData = reader.ReadUInt64();
                        uint minmax = (uint)(bigData&0xFFFFFFFF);
                        // The top 4 bits of the low word are flags. hasMNTData holds only when
                        // they equal 2 or 3 (bit 29 set, bits 31 and 30 clear), and hasRGBData
                        // follows bit 28.
                        uint encodedData = minmax >> 28;

                        bool hasMNTData = (encodedData >> 1) == 1;
                        bool hasRGBData = (encodedData & 1) == 1;

                        if (hasMNTData || hasRGBData){
                            NodeStaticData nodeStatData = new NodeStaticData();

                            uint highData = (uint)(bigData >> 32);
                            // The level sits in the top 8 bits of the high word. Quadrant digits
                            // are 2 bits each, read from the lowest pair upward and inserted at
                            // the front. For example, level 3 with low bits 100111 gives 3, then
                            // 1, then 2, so the ident is "213".
                            uint level = highData >> 24;

                            identStrBuilder.Clear();
                            lowMask = 3; // == 00000000 00000000 00000000 00000011
                            for(int l = 0; l < level; l++) {
                                uint q = (highData & lowMask) >> (l * 2);
                                lowMask = lowMask << 2;
                                identStrBuilder.Insert(0, q.ToString());                        
                            }
                            string ident = identStrBuilder.ToString();
                            
                            // Minimum altitude is in bits 14..27 and maximum in bits 0..13, so
                            // each ranges from 0 to 16383 before the 1000 offset is removed.
                            int curMinAltitude = (int)((minmax & 0x0FFFC000) >> 14);
                            int curMaxAltitude = (int)(minmax & 0x3FFF);
                            //Hardcoded
                            nodeStatData.minAltitude = curMinAltitude - 1000;
                            nodeStatData.maxAltitude = curMaxAltitude - 1000;

                            pathBuilderCommon.Clear();
                            // Each digit becomes one directory level. Ident "213" gives "\2\1\3",
                            // so the imagery path is rgbRootPath + "\2\1\3.dds".
                            for(int i=0;i<ident.Length;i++) {
                                pathBuilderCommon.Append("\\").Append(ident[i]);
                            }
                            string nodePath = pathBuilderCommon.ToString();
                            nodeStatData.rgbPath = this.rgbRootPath + nodePath +".dds";
                            nodeStatData.hPath = this.mntRootPath + nodePath +".raw";

                            nodeStatData.rgbExistsOnDisk = hasRGBData;
                            nodeStatData.heightmapExistsOnDisk = hasMNTData;

                            // If an ident repeats in the file, the first record is kept.
                            if(this.nodeStaticDataDict.ContainsKey(ident) == false) {
                                this.nodeStaticDataDict.Add(ident, nodeStatData);
                            }
                        }
                    }
                
                }
            }
            isReady = true;
            yield return null;
        }

        /// <summary>
        /// Returns the existing slot if there is one. Otherwise it takes a free slot, or slot 0
        /// when hasData is false. If the queue is empty, the error is logged and no mapping is
        /// added, so the lookup below throws KeyNotFoundException.
        /// </summary>
        private int MapIdentToTexArrayIdx(string ident,bool hasData = true) {
            if(this.ident2texarrayMapper.ContainsKey(ident) == false) {
                try {
                    int index = 0;
                    if(hasData) {
                        index = freeTexArrayIndices.Dequeue();
                    }
                    this.ident2texarrayMapper.Add(ident, index);
                }catch(InvalidOperationException) {
                    Debug.LogError("freeTexArrayIndices is empty => need larger texArray");
                    Debug.LogError("===========");
                }
            }
            return ident2texarrayMapper[ident];
        }
        private void UnmapIdentToTexArrayIdx(string ident) {
            if(this.ident2texarrayMapper.ContainsKey(ident) == true) {
                // Slot 0 is shared by all tiles without data and was never dequeued, so it must
                // not be put back into the free queue.
                if(this.ident2texarrayMapper[ident] != 0) {
                    freeTexArrayIndices.Enqueue(ident2texarrayMapper[ident]);
                }
                this.ident2texarrayMapper.Remove(ident);
            }
        }

        /// <summary>
        /// Fails when nodes.Count reaches cacheSize. Otherwise each ident not yet mapped gets a
        /// slot, a place in the FIFO queue and dummy heights. Only idents with a static record go
        /// into requestedNodes; unknown ones stay cached on slot 0 with dummy data. A repeated
        /// ident is already mapped by its second occurrence and is skipped.
        /// </summary>
        public WorldModuleState PrepareRequests(List<string> nodes) {
            addedNodes = 0;
            idUsedSet = new HashSet<string>(nodes);
            requestedNodes.Clear();
            if(this.cacheSize <= nodes.Count) {
                Debug.LogError("Cache size is too small");
                return WorldModuleState.CacheSizeError;
            }
            for(int i=0;i<nodes.Count; i++) {
                string ident = nodes[i];
                if(this.ident2texarrayMapper.ContainsKey(ident) == false) {

                    // Evicts in FIFO order until one more entry fits. Entries still in the current
                    // request are rotated to the back, not dropped. This terminates only because
                    // nodes.Count < cacheSize was checked above.
                    while(idCachedQueue.Count+1 >= cacheSize) {
                        string id = idCachedQueue.Dequeue(); // invalidate cache--   
                        if(idUsedSet.Contains(id) == false) {
                            nodeStreamedElevationDataDict.Remove(id);
                            UnmapIdentToTexArrayIdx(id);
                        }
                        else {// try again with the next one in the queue
                            idCachedQueue.Enqueue(id);
                        }
                    }                      

                    // The tile claims a real slot only if it has a static record with at least one
                    // file on disk.
                    this.MapIdentToTexArrayIdx(ident, nodeStaticDataDict.ContainsKey(ident) && (nodeStaticDataDict[ident].rgbExistsOnDisk || nodeStaticDataDict[ident].heightmapExistsOnDisk));
                    idCachedQueue.Enqueue(ident);
                    // Eviction removes this entry together with the mapping, so an ident that was
                    // not mapped has no entry here and Add does not collide.
                    nodeStreamedElevationDataDict.Add(ident, this.dummyRawHeightmapBytes);
                    if(nodeStaticDataDict.ContainsKey(ident)) {
                        requestedNodes.Add(ident);
                    }
                    addedNodes++;
                }
            }
            return WorldModuleState.ReadyToRequest;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It stores the DDS payload without its fixed-size header,
        /// which is the layout MakeTexturesFromRetrievedData copies into textureRGB.
        /// </summary>
        private void LoadRGBBytesFromFile(object threadContext) {
            String ident = threadContext as String;
            string rgbPath = this.nodeStaticDataDict[ident].rgbPath;
            if(rgbPath != "") {
                using(FileStream stream = new FileStream(rgbPath, FileMode.Open, FileAccess.Read)) {
                    stream.Position = DDSHandler.cHeaderSize; // Skip header
                    using(BinaryReader reader = new BinaryReader(stream)) {
                        this.rgbRequestsSyncDict.Add(ident, reader.ReadBytes((int)stream.Length-DDSHandler.cHeaderSize));
                    }
                }
            }
            // Several workers can finish at the same time, so the increment is locked.
            // WaitForRequestedData only reads the value.
            lock(counterSyncLock) {
                threadCounter++;
            }
        }
        private void LoadMNTBytesFromFile(object threadContext) {
            String ident = threadContext as String;
            string hPath = this.nodeStaticDataDict[ident].hPath;
            if(hPath != "") {
                this.hRequestsSyncDict.Add(ident, File.ReadAllBytes(hPath));
            }
            lock(counterSyncLock) {
                threadCounter++;
            }
        }

        /// <summary>
        /// Queues one work item per file that exists. LaunchThreads has already counted the missing
        /// ones.
        /// </summary>
        private void TryAddByteLoaderThread(string ident) {
            if(nodeStaticDataDict[ident].heightmapExistsOnDisk) {
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(LoadMNTBytesFromFile), ident);
            }
            if(nodeStaticDataDict[ident].rgbExistsOnDisk) {
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRGBBytesFromFile), ident);
            }
        }

        public WorldModuleState PrepareThreads()
        {
            lastThreadIdxLaunched = 0;
            threadCounter=0;
            return WorldModuleState.ThreadsReady;
        }
        /// <summary>
        /// Resets the counter before queuing any worker, so no completion is lost to the reset.
        /// Every requested node adds up to 2 in all: once now for each missing file, and once from
        /// a worker for each present file.
        /// </summary>
        public WorldModuleState LaunchThreads(int nbOfThreadsToProcess=1) {
            threadCounter = 0;
            
                for(int i=0; i<requestedNodes.Count;i++) {
                    string ident = requestedNodes[i];
                    if(nodeStaticDataDict.ContainsKey(ident)) {
                        if(nodeStaticDataDict[ident].heightmapExistsOnDisk == false) {
                            lock(counterSyncLock) {
                                threadCounter++;
                            }
                        }
                        if(nodeStaticDataDict[ident].rgbExistsOnDisk == false) {
                            lock(counterSyncLock) {
                                threadCounter++;
                            }
                        }
                        TryAddByteLoaderThread(ident);
                    }
                    else {
                        lock(counterSyncLock) {
                            threadCounter+=2;
                        }
                    }
                    lastThreadIdxLaunched =i+1;
                }          
            return WorldModuleState.ThreadsLaunched;
        }

        /// <summary>
        /// Polls until the counter reaches twice the number of requested nodes; for example, 5
        /// nodes need 10. This must come before MakeTexturesFromRetrievedData, which shrinks
        /// requestedNodes and so changes the target.
        /// </summary>
        public WorldModuleState WaitForRequestedData()
        {
            if(threadCounter != requestedNodes.Count * 2) {
                return WorldModuleState.WaitingForRequestedData;
            }
            else {
                lastProcessedNodeIdx = 0;
                return WorldModuleState.RequestedDataRetrieved;
            }
        }   

        /// <summary>
        /// Handles up to nbOfNodesToProcess nodes from the front of requestedNodes, then removes
        /// them, so repeated calls go through the list in batches. It returns TexturesReady once
        /// the list is empty.
        /// </summary>
        public WorldModuleState MakeTexturesFromRetrievedData(int nbOfNodesToProcess=1) {
            nbOfNodesToProcess = Mathf.Min(nbOfNodesToProcess, requestedNodes.Count);

            for(int i=0; i<nbOfNodesToProcess; i++) {
                string ident = this.requestedNodes[i];
                if(this.nodeStaticDataDict.ContainsKey(ident)) {
                    // Records the slot so UpdateTextureArray will publish it.
                    writtenIndices.Add(this.ident2texarrayMapper[ident]);
                    if(this.nodeStaticDataDict[ident].rgbExistsOnDisk) {
                        
                        // NativeArray.CopyFrom needs equal lengths, so every DDS payload must
                        // match the raw size of the nodata DDS, all mips included.
                        var bytes = textureRGB.GetRawTextureData<byte>();
                        bytes.CopyFrom(this.rgbRequestsSyncDict[ident]);

                        textureRGB.Apply();

                        for(int mipIdx=0; mipIdx<textureRGB.mipmapCount; mipIdx++) {
                            Graphics.CopyTexture(textureRGB, 0, mipIdx, rgbTextureArrayDirty, ident2texarrayMapper[ident], mipIdx);
                        }
                        // Counts only tiles whose imagery was loaded from disk.
                        lastProcessedNodeIdx++;
                        this.rgbRequestsSyncDict.Remove(ident);
                    }
                    else {
                        for(int mipIdx=0; mipIdx<dummyRGBTex.mipmapCount; mipIdx++) {
                            Graphics.CopyTexture(dummyRGBTex, 0, mipIdx, rgbTextureArrayDirty, ident2texarrayMapper[ident], mipIdx);
                        }
                    }
                    if(nodeStaticDataDict[ident].heightmapExistsOnDisk) {
                        // Real heights replace the dummy bytes, so the CPU copy matches what goes
                        // into the slot.
                        nodeStreamedElevationDataDict[ident] = this.hRequestsSyncDict[ident];
                        
                        var byteTex = textureMNT.GetRawTextureData<byte>();
                        byteTex.CopyFrom(nodeStreamedElevationDataDict[ident]);
                        
                        textureMNT.Apply();

                        Graphics.CopyTexture(textureMNT, 0, 0, heightmapTextureArrayDirty, ident2texarrayMapper[ident], 0);
                        
                        this.hRequestsSyncDict.Remove(ident);
                    }
                    else {
                        Graphics.CopyTexture(dummyRawHeightmapTex, 0, 0, heightmapTextureArrayDirty, ident2texarrayMapper[ident], 0);
                    }
                }
            }
            // Removing the handled nodes means the next call starts at index 0 again.
            this.requestedNodes.RemoveRange(0, nbOfNodesToProcess);
            if(this.requestedNodes.Count == 0) {
               return WorldModuleState.TexturesReady;
            }
            else {
                return WorldModuleState.RequestedDataRetrieved;
            }
        }

        /// <summary>
        /// Copies each written slot from the dirty arrays to the live ones, with all mips for
        /// imagery and one level for heights. Slot 0 is skipped, so the live arrays keep the
        /// dummies the constructor wrote there.
        /// </summary>
        public void UpdateTextureArray() {
            for(int i=0;i<writtenIndices.Count;i++) {
                if(writtenIndices[i] != 0) {
                    for(int mipIdx=0; mipIdx<textureRGB.mipmapCount; mipIdx++) {
                        Graphics.CopyTexture(
                            rgbTextureArrayDirty, writtenIndices[i], mipIdx,
                            rgbTextureArray, writtenIndices[i], mipIdx);
                    }

                    Graphics.CopyTexture(
                            heightmapTextureArrayDirty, writtenIndices[i], 0,
                            heightmapTextureArray, writtenIndices[i], 0);
                }
            }
            writtenIndices.Clear();
        }


        public WorldModuleState TrimCachedData() {
            // Trims to fewer than cacheSize-200 entries, with the same skip-if-in-use rotation.
            // Each entry is looked at once at most, so entries in use stay even beyond that.
            int toCache = (this.cacheSize - 200);
            // For example, with cacheSize 512 and 500 queued entries of which none are in use, 189
            // are evicted and 311 remain.
            int toCheck = idCachedQueue.Count;
            while(idCachedQueue.Count >= toCache && toCheck-- > 0) {
                string id = idCachedQueue.Dequeue(); // invalidate cache-> bye memory
                //if not used bye
                if(idUsedSet.Contains(id) == false) {
                    nodeStreamedElevationDataDict.Remove(id);
                    UnmapIdentToTexArrayIdx(id);
                }
                else {// try again with the next one in the queue
                    idCachedQueue.Enqueue(id);
                }
            }                      
            return WorldModuleState.CacheDataTrimmed;
        }
}
}
