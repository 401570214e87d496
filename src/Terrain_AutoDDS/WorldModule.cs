/*
 * Drives a quadtree-based terrain as a Unity component. Setup starts a state machine that Update
 * advances one step per frame: it first builds the quadtree, LOD ranges, materials and GPU
 * buffers, then loops through node selection, cache requests, texture building and tile updates.
 * Each loop picks quadtree nodes by distance to the viewer and hands them to a WorldCacheManager,
 * which fetches and packs their textures. It then places one pooled patch GameObject per node,
 * with per-tile shader properties. Zone data pushed in through RefreshZoneBuffer is uploaded
 * during the texture step to two compute buffers shared by both materials. The remaining methods
 * convert between GPS coordinates and world space, and sample heightmap bytes (through raycasts
 * against tile colliders or file reads) to project points onto the ground and raymarch ray hits.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Terrain_AutoDDS{
	public class WorldModule : MonoBehaviour, IWorldManager, ICoordinatesSystem{
		/// <summary>
		/// Current step of the per-frame state machine in Update; Awake resets it and only Setup
		/// moves it past NotInitialized, so nothing loads until Setup is called.
		/// </summary>
		private WorldModuleState state = WorldModuleState.NotInitialized;

		/// <summary>
		/// Prefab instantiated for every tile; BaseInit replaces any inspector value with the
		/// patch64_10b resource.
		/// </summary>
		public GameObject patch;
		public Transform viewer; //We don't know yet who is the main Camera consummer of this module.
		public int pool;
		/// <summary>
		/// Ratio between successive LOD ranges, read only by UpdateRanges.
		/// </summary>
		public float steprng=2;
		public float fpskept=1;
		/// <summary>
		/// Distance threshold per quadtree level, from level 0 (root) to 12; a node is refined only
		/// while the viewer is within both its own level's range and the next level's range.
		/// </summary>
		public float[] ranges;
		
		private Texture2D noDataTex;

		/// <summary>
		/// Pool of tile GameObjects reused by index: tile i shows nodes[i] on each mesh update, and
		/// surplus tiles are deactivated rather than destroyed.
		/// </summary>
		private List<GameObject> tiles;
		/// <summary>
		/// Nodes selected for rendering, rebuilt from nodeset on each selection pass;
		/// GetActiveTiles and the listeners receive this list itself.
		/// </summary>
		private List<string> nodes;
		private HashSet<string> nodeset;
		private int displayedTilesNb=0;
		
		private WorldCacheManager cache;
		
		private bool isWinter=false;
		public Material summerMat;
		public Material winterMat;
		
		
		public List<INodeUpdateListener> nodeUpdtListeners;
		 
		// ----- buffers -----
		private ComputeBuffer segmentsBuffer; // used to decode height values
		private ComputeBuffer headersBuffer; // also used to decode height values. See the height shader	
		
		private bool isQtReady = false;
		private bool isReady = false;
		
		private MaterialPropertyBlock propBlock;
		
		public QuadTree Qt { get; set; }	
		public Vector2 Offset { get; set; }
		public float Scale { get; set; }
		public float noAltitudeValue { get; set; }
		
		MeshRenderer rendererHolder;
		
		// ---
		List<RaymarchingStruct> raymarchList;
		
		/// <summary>
		/// Snapshot of the previous selection, compared with nodeset to decide whether listeners
		/// are told about a change.
		/// </summary>
		private HashSet<string> lastNodeset;
		private bool forceUpdate;
		
		/// <summary>
		/// When true, the loop skips launching cache threads and goes straight to building textures
		/// from what was already retrieved.
		/// </summary>
		public bool doNoMore = false;
		
		/// <summary>
		/// Latest arrays from RefreshZoneBuffer, waiting to be uploaded; both must be set, and both
		/// are cleared once uploaded.
		/// </summary>
		private int[] mHeadersBufferFromZoneModule;
		private float[] mDataBufferFromZoneModule;
		/// <summary>
		/// Fixed-size staging arrays matching the compute buffer sizes, so each upload fills the
		/// whole buffer.
		/// </summary>
		private int[] mSaveHeaders;
		private float[] mSaveData;
		
		public bool setbuffbool;
		
		/// <summary>
		/// Marker transforms created in BaseInit and moved by RaycastOnTerrain to the entry, exit
		/// and raymarched hit points.
		/// </summary>
		public Transform selectionEntryDummy;
		public Transform selectionExitDummy;
		public Transform raymarchedCollision;
		
		public void SetNoDataTile()
        {          
            // Any failure (style, texture or material missing) is swallowed, leaving both
            // materials with their previous no-data texture.
            try
            {
                noDataTex = Style.GetStyle("default").GetTexture2D("noDataTile", true);
                noDataTex.wrapMode = TextureWrapMode.Repeat;
                summerMat.SetTexture("_NoDataTex", noDataTex);
                winterMat.SetTexture("_NoDataTex", noDataTex);

            }catch
            {
            }
        }
		
		
		
		public bool IsReady()
        {
			return isReady;	
		}
		
		public void ForceUpdateTile()
        {
			// Makes the next selection pass notify listeners even if the node set is unchanged.
			forceUpdate=true;
		}
		
		// ----------------------------------------------
		// ---------------- HELPER FUNCTIONS ------------
		// ----------------------------------------------
		
		Nullable<TerrainBoundaries> ReadTerrainBoundariesData(string fpath)
		{
			// Parses key=value lines. Unknown keys are ignored, an unparseable integer logs an
			// error and stores 0, and keys absent from the file keep what new TerrainBoundaries()
			// gives them. Any exception, such as a missing file, logs a warning and returns null,
			// which makes LaunchCacheInit fall back to ConfigurationManager values.
			TerrainBoundaries tb=new TerrainBoundaries();
			
			string content ;
			string[] tokens;
			try
			{
				using(StreamReader sr = new StreamReader(fpath))
				{
					content = sr.ReadToEnd();
					// Splitting on '\n' leaves any '\r' at the end of each line; the Trim calls
					// below remove it.
					string[] lines = content.Split('\n');
					for(int i=0; i<lines.Length; i++)
					{
						// A line like 'a=b=c' splits into three tokens and is reported as a syntax
						// error rather than parsed; blank lines are skipped silently.
						tokens = lines[i].Trim().Split('=');
						if(tokens.Length == 2 )
						{
							int v;
							switch(tokens[0].Trim())
							{
								case "realworld_visible_xmin":
									if(int.TryParse(tokens[1].Trim(), out v))
										tb.xmin = v;
									else
									{
										Debug.LogError("In "+fpath+": 'realworld_visible_xmin' field could not be parsed");
										tb.xmin = 0;
									}
								continue;
								
								case "realworld_visible_xmax":
									if(int.TryParse(tokens[1].Trim(), out v))
										tb.xmax = v;
									else
									{
										Debug.LogError("In "+fpath+": 'realworld_visible_xmax' field could not be parsed");
										tb.xmax = 0;
									}
								continue;
								
								case "realworld_visible_ymin":
									if(int.TryParse(tokens[1].Trim(), out v))
										tb.ymin = v;
									else
									{
										Debug.LogError("In "+fpath+": 'realworld_visible_ymin' field could not be parsed");
										tb.ymin = 0;
									}
								continue;
								
								case "realworld_visible_ymax":
									if(int.TryParse(tokens[1].Trim(), out v))
										tb.ymax = v;
									else
									{
										Debug.LogError("In "+fpath+": 'realworld_visible_ymax' field could not be parsed");
										tb.ymax = 0;
									}
								continue;
								
								case "fullpyramid_topleft_realworld_xcoord":
									if(int.TryParse(tokens[1].Trim(), out v))
										tb.xTopLeft = v;
									else
									{
										Debug.LogError("In StreamingA"+fpath+" 'fullpyramid_topleft_realworld_xcoord' field could not be parsed");
										tb.xTopLeft = 0;
									}
								continue;
								
								case "fullpyramid_topleft_realworld_ycoord":
									if(int.TryParse(tokens[1].Trim(), out v))
										tb.yTopLeft = v;
									else
									{
										Debug.LogError("In StreamingA"+fpath+" 'fullpyramid_topleft_realworld_ycoord' field could not be parsed");
										tb.yTopLeft = 0;
									}
								continue;
								
								default:
								continue;
							}
						}
						else if(!string.IsNullOrEmpty(lines[i].Trim()))
						{
							Debug.LogError("Syntax error in boundariesData file : "+lines[i]);
						}
					}
				}
			}
			catch(Exception e) 
			{
				Debug.LogWarning("boundariesData could not be read:"+e.Message);
				return null;
			}
			
			return tb;
		}
		
		private void UpdateRanges()
		{
			// Rebuilds the ranges geometrically from the finest level up. ranges[12] = 120/13 ≈
			// 9.23, and each coarser level is steprng times the next: with steprng 2, ranges[11] ≈
			// 18.46 and ranges[0] ≈ 9.23 × 4096 ≈ 37800. It writes 13 entries, so ranges must
			// already hold at least 13.
			int maxLod = 12;
			
			ranges[maxLod]= 120f/(maxLod+1);
			
			for(int l=maxLod-1; l>=0; l--)
			{
				ranges[l] = ranges[l+1] * steprng;
			}
		}
		
		public void Activate()
		{
			gameObject.SetActive(true);	
		}
		
		public void Deactivate()
		{
			gameObject.SetActive(false);
		}
		
		public void Setup()
		{
			// Starts the initialization chain on the next Update.
			state = WorldModuleState.Initializing;
		}
		
		public List<string> GetActiveTiles()
		{
			return nodes;
		}
		
		// -----------------------------------------------
		// --------------- COROUTINES and UPDATE ---------
		// -----------------------------------------------
		public void Awake()
		{
			state = WorldModuleState.NotInitialized;
		}
		
		public void Update()
		{
			// Exactly one branch runs per frame, so each step gets its own frame. The steady loop
			// goes MeshDataJustUpdated, node selection, PrepareRequests, PrepareThreads,
			// LaunchThreads, WaitForRequestedData, MakeTexturesFromRetrievedData, TexturesReady,
			// mesh update, then back. Any state without a branch leaves Update doing nothing.
			if(state == WorldModuleState.Initializing)
			{
				state = LaunchBaseInit();	
			}
			else if(state == WorldModuleState.BaseInitLaunched || state == WorldModuleState.WaitingForBaseInit )
			{
				state = WaitForBaseInit();	
			}
			else if(state == WorldModuleState.BaseInitialized)
			{
				state = LaunchCacheInit();	
			}
			else if(state == WorldModuleState.CacheInitLaunched || state == WorldModuleState.WaitingForCacheInit)
			{
				state = WaitForCacheInit();	
			}
			else if(state == WorldModuleState.CacheInitialized)
			{
				Debug.Log("InitGPUBuffers");
				state = InitGPUBuffers();
			}
			else if(state == WorldModuleState.GPUBuffertsInitialized)
			{
				state = WorldModuleState.JustInitialized;
				// IsReady turns true only here, after the GPU buffers exist and one frame before
				// the first node selection.
				isReady=true;
			}
			else if(state == WorldModuleState.JustInitialized || state == WorldModuleState.MeshDataJustUpdated ) // First iteration too
			{
				state = LaunchRenderSetOfNodeCalculation();
			}
			else if(state == WorldModuleState.NodeListJustComputed)
			{
				state = cache.PrepareRequests(nodes);
			}
			else if(state == WorldModuleState.ReadyToRequest)
			{
				state = cache.PrepareThreads();
			}
			else if(state == WorldModuleState.ThreadsReady)
			{
				if(!doNoMore){
					// doNoMore bypasses both the thread launch and the wait for requested data.
					state = cache.LaunchThreads(1);
				}
				else{
					state=WorldModuleState.RequestedDataRetrieved;
				}
			}
			else if(state == WorldModuleState.ThreadsLaunched || state == WorldModuleState.WaitingForRequestedData)
			{
				state = cache.WaitForRequestedData();
			}
			else if(state == WorldModuleState.RequestedDataRetrieved)
			{
				// At most maxTileNbrToLoadPerFrame tiles are handled per call; the state the cache
				// returns decides whether this step runs again.
				state = cache.MakeTexturesFromRetrievedData((int)ConfigurationManager.maxTileNbrToLoadPerFrame);
			}
			else if(state == WorldModuleState.TexturesReady)
			{
				// The texture array is updated and the zone buffers uploaded before tiles receive
				// their per-tile indices and offsets. UpdateMeshData's result is then replaced by
				// MeshDataJustUpdated, which restarts node selection next frame.
				cache.UpdateTextureArray();
				SetGPUBuffers();
				state = UpdateMeshData();
				state = WorldModuleState.MeshDataJustUpdated;
			}
		}
		
		private IEnumerator BaseInit(){	
			// All work runs before the single yield, and StartCoroutine executes a coroutine up to
			// its first yield immediately, so isQtReady is already true when LaunchBaseInit
			// returns.
			propBlock = new MaterialPropertyBlock();
			raymarchList = new List<RaymarchingStruct>();
			
			// Tile generation : Try to load default txt value, 
			// store default material properties and 
			// generate the initial set of nodes

			noDataTex = TexturesUtils.TextureFromFile(Path.Combine(Application.streamingAssetsPath, "noData.png"));
			// Repeat wrapping lets the no-data texture tile across a patch.
			noDataTex.wrapMode = TextureWrapMode.Repeat;
			
			Debug.Log("Running");
				
			// Creates new marker objects under this transform, replacing any assigned in the
			// inspector.
			selectionEntryDummy =new GameObject("SelectionEntryDummy").transform;
			selectionEntryDummy.SetParent(transform);
			
			selectionExitDummy =new GameObject("SelectionExitDummy").transform;
			selectionExitDummy.SetParent(transform);

			raymarchedCollision =new GameObject("RaymarchedCollision").transform;
			raymarchedCollision.SetParent(transform);

				
			patch = Resources.Load<GameObject>("patch64_10b");
			
			// One world unit equals 128 source units. The height decoders and SetTileAABB use the
			// same 1/128 factor as literals, so changing Scale alone leaves them out of step.
			Scale = 1.0f/128.0f;
			
			nodeset = new HashSet<string>();
			nodes = new List<string>();
			tiles=new List<GameObject>(512);
			
			// Init QuadTree
			Bounds bounds = new Bounds(Vector3.zero, new Vector3(5000, 1, 5000));
			int maxLod = 12;
			// Root bounds are 5000 wide in x and z and centred on the origin, so the terrain spans
			// -2500 to 2500 on both axes. GetFinestTileNameAndUVUnder and the offset computation
			// in LaunchCacheInit use these same numbers.
			Qt = new QuadTree(bounds, maxLod, 1000);
			// Only indexes 0 to 11 are filled below, so ranges[12] stays 0 and a level-11 node is
			// refined only at zero distance.
			ranges= new float[maxLod+1];
			
			ranges[0]= 1400.000f;
			ranges[1]= 1000.000f;
			ranges[2]= 800.000f;
			ranges[3]= 500.000f;
			ranges[4]= 250.000f;
			ranges[5]=200.0f;
			ranges[6]= 150.000f;
			ranges[7]= 100.000f;
			ranges[8]= 50.000f;
			ranges[9]= 25.000f;
			ranges[10]= 10.000f;
			ranges[11]= 3.000f;
			

			
			nodeUpdtListeners = new List<INodeUpdateListener>();
		
			isQtReady = true;
			
			yield return null;
		}
		
		private WorldModuleState LaunchBaseInit(){
			
			// Launch the coroutine init to wait for disk initialization
			StartCoroutine(BaseInit());
			
			return WorldModuleState.BaseInitLaunched;	
		}
		
		public WorldModuleState WaitForBaseInit(){
			
			if(!isQtReady){
				return WorldModuleState.WaitingForBaseInit;	
			}
			
			return WorldModuleState.BaseInitialized;	
		}
		
		private WorldModuleState LaunchCacheInit(){
			
			// Init cache
			cache = new WorldCacheManager(
				ConfigurationManager.minmaxfilepath,
				ConfigurationManager.mntDataPath,
				ConfigurationManager.rgbDataPath,
				ConfigurationManager.mntNodataFilePath,
				ConfigurationManager.rgbNodataFilePath
			);
			
			// A 67-sample side selects the 67x67 shaders and any other size falls back to the
			// 65x65 ones; the height decoders below make the same split.
			if(cache.mntSideSize == 67)
			{
				summerMat = new Material(Shader.Find("Unlit/height_67x67"));
				winterMat = new Material(Shader.Find("Unlit/height_snowy_67x67"));
			}
			else{
				summerMat = new Material(Shader.Find("Unlit/height_legacy_65x65"));
				winterMat = new Material(Shader.Find("Unlit/height_snowy_65x65"));
			}

			
			summerMat.enableInstancing = true;
			winterMat.enableInstancing = true;
			summerMat.SetTexture("_MainTex", cache.rgbTextureArray);
			summerMat.SetTexture("_HTextures", cache.heightmapTextureArray);
			summerMat.SetTexture("_NoDataTex",noDataTex);
			winterMat.SetTexture("_MainTex", cache.rgbTextureArray);
			winterMat.SetTexture("_HTextures", cache.heightmapTextureArray);
			winterMat.SetTexture("_NoDataTex",noDataTex);
			
			
			Nullable<TerrainBoundaries> boundaries = ReadTerrainBoundariesData(ConfigurationManager.boundariesFilePath);
			if(boundaries != null)
            {
                Vector2 topLeft =new Vector2(((TerrainBoundaries)boundaries).xTopLeft , ((TerrainBoundaries)boundaries).yTopLeft );
				// The quadtree's top-left corner (-2500, 2500) in source units, i.e. (-320000,
				// 320000) with Scale 1/128. Since Offset = correctedTopLeft - topLeft,
				// GPSCoordsToPosition(topLeft) = (topLeft + Offset) × Scale lands exactly on world
				// x -2500, z 2500.
				Vector2 correctedTopLeft = (new Vector2(-2500,2500))/Scale;
				Offset = (topLeft - correctedTopLeft) * -1.0f;
								
				Vector3 leftBottomCorner =  GPSCoordsToPosition(  new Vector2( ((TerrainBoundaries)boundaries).xmin, ((TerrainBoundaries)boundaries).ymin));
				Vector3 rightTopCorner =  GPSCoordsToPosition(  new Vector2( ((TerrainBoundaries)boundaries).xmax, ((TerrainBoundaries)boundaries).ymax));
				
				// _Limits packs the visible rectangle in world units as (xmin, xmax, zmin, zmax).
				Vector4 limits = new Vector4(leftBottomCorner.x, 
					rightTopCorner.x, 
					leftBottomCorner.z, 
					rightTopCorner.z );
					
				summerMat.SetVector("_Limits", limits);
				winterMat.SetVector("_Limits", limits);
			}
			else
			{
				Vector2 topLeft =ConfigurationManager.GetTerrainOffset();
				Vector2 correctedTopLeft= new Vector2(-2500,2500)/Scale;
				Offset = (topLeft - correctedTopLeft) * -1.0f;
				
				Vector4 limits = ConfigurationManager.GetTerrainLimits();
				
				summerMat.SetVector("_Limits", limits);
				winterMat.SetVector("_Limits", limits);
			}
			
			// Launch the coroutine init to wait for disk initialization			
			StartCoroutine(cache.BuildStaticData());	
			
			return WorldModuleState.CacheInitLaunched;	
		}
		
		public WorldModuleState WaitForCacheInit(){
			
			if(!cache.isReady){
				return WorldModuleState.WaitingForCacheInit;	
			}
			
			return WorldModuleState.CacheInitialized;	
		}
		
		private WorldModuleState LaunchRenderSetOfNodeCalculation()
		{
			// Culling and LOD selection
			if(Qt!=null)
			{
				// The previous set is copied before clearing because nodeset is refilled in place.
				lastNodeset=new HashSet<string>(nodeset);
				nodeset.Clear();
				// Root diagonal in the xz plane from the half-width: sqrt(2·e²) = e·√2, so extents
				// of 2500 give about 3535.5. Only the x extent is used, which treats the root as
				// square.
				float rootDiag = Mathf.Sqrt(2 * (Qt.GetAABB("0").extents.x * Qt.GetAABB("0").extents.x   ) ) ;
				int rootLvl = 0;
				BuildRenderSetOfNode_rec_opt("0", rootLvl, rootDiag, viewer.position, viewer.forward);
			}
			else
			{
				Debug.LogError("BuildRenderSetOfNode: Null QuadTree Error");
			}
			
			// nodes takes the HashSet's enumeration order, which is the order in which
			// UpdateMeshData assigns tiles.
			nodes=new List<string>(nodeset);
			
			
			// Listeners are called only when the selection changed or a forced update was
			// requested.
			if(!nodeset.SetEquals(lastNodeset) || forceUpdate)
			{
				forceUpdate=false;
				for(int n=0;n<nodeUpdtListeners.Count;n++)
				{
					nodeUpdtListeners[n].UpdateActiveNodes(nodes);					
				}
			}
			
			return WorldModuleState.NodeListJustComputed;
		}
		
		/// <summary>
		/// Staging arrays and compute buffers are sized to match: 64000 floats fill 16000 elements
		/// of 16 bytes, and 32000 ints fill 8000 elements of 16 bytes. Both materials are bound to
		/// the same two buffers.
		/// </summary>
		private WorldModuleState InitGPUBuffers()
		{
			
			// init arrays
			mSaveData = new float[64000];
			mSaveHeaders = new int[32000];
			
			// init compute buffer with dummy data
			segmentsBuffer = new ComputeBuffer(4000 * 4, 4 * 4);
			headersBuffer = new ComputeBuffer(2000 * 4, 4 * 4);
			
			winterMat.SetBuffer("_Segments", segmentsBuffer);
			winterMat.SetBuffer("_Headers", headersBuffer);
			
			summerMat.SetBuffer("_Segments", segmentsBuffer);
			summerMat.SetBuffer("_Headers", headersBuffer);
			
			return WorldModuleState.GPUBuffertsInitialized;
		}
		
		private WorldModuleState SetGPUBuffers()
		{
			// Uploads only when RefreshZoneBuffer has supplied both arrays since the last upload.
			// Array.Copy throws if an incoming array is longer than 64000 or 32000 entries, and
			// staging entries past a shorter array keep values from earlier uploads.
			if (mHeadersBufferFromZoneModule != null && mDataBufferFromZoneModule != null)
			{
				Array.Copy(mDataBufferFromZoneModule, mSaveData, mDataBufferFromZoneModule.Length);
				Array.Copy(mHeadersBufferFromZoneModule, mSaveHeaders, mHeadersBufferFromZoneModule.Length);
				
				headersBuffer.SetData(mSaveHeaders);
				segmentsBuffer.SetData(mSaveData);
				
				// Clearing the pending references makes each RefreshZoneBuffer call produce a
				// single upload.
				mHeadersBufferFromZoneModule = null;
				mDataBufferFromZoneModule = null;
			}
			
			return WorldModuleState.GPUBuffertsJustSet;
		}
		
	
		private WorldModuleState WorldModuleStateUpdateMeshData()
		{
			return WorldModuleState.MeshDataJustUpdated;	
		}
		
		
		public void RefreshZoneBuffer(int[] pHeaderBuffer, float[] pDataBuffer)
		{
			// Only references are stored; the arrays are read later in the TexturesReady step, so
			// their contents at that moment are what gets uploaded.
			mHeadersBufferFromZoneModule = pHeaderBuffer;
			mDataBufferFromZoneModule = pDataBuffer;
		}
		
		private void SetTileAABB(GameObject tile, string nodeIdent)
		{
			
			// Fits the tile's BoxCollider to the node's altitude range when its heightmap exists
			// on disk. For example, minAltitude 256 and maxAltitude 1280 give center y (2 + 10)/2
			// = 6 and height 10 - 2 = 8. The x and z size stay 10, which the tile's localScale of
			// size×0.1 turns into the node's world width. Without static data or an on-disk
			// heightmap the collider is left unchanged, keeping whatever the tile's previous node
			// set.
			Vector3 tileCenter=Vector3.zero;
			Vector3 tileSize=new Vector3(10.0f,0,10.0f);
			
			if(cache.nodeStaticDataDict.ContainsKey(nodeIdent))
			{

				NodeStaticData nsd = cache.nodeStaticDataDict[nodeIdent];
			
				if(nsd.heightmapExistsOnDisk){
					tileCenter = tile.transform.InverseTransformPoint( tile.transform.position + new Vector3(0,(nsd.maxAltitude/128.0f + nsd.minAltitude/128.0f)/2.0f,0));

					tileSize = new Vector3(tileSize.x,(nsd.maxAltitude/128.0f) - (nsd.minAltitude/128.0f),tileSize.z);
					// Only y can be negative here, when min exceeds max; the whole size is then
					// zeroed.
					if(tileSize.x<0 || tileSize.y<0 || tileSize.z<0)
					{
						tileSize=Vector3.zero;
						Debug.LogError("Error : bad minmax values for : "+nodeIdent + " ("+nsd.minAltitude +", "+nsd.maxAltitude+"). Setting bounds to zero");
					}
					
					// A node whose maxAltitude is -1000 gets 20 extra units of collider height.
					if(nsd.maxAltitude == -1000)
					{
						tileSize += Vector3.up*20.0f;
					}
					
					tile.GetComponent<BoxCollider>().center = tileCenter ;
					tile.GetComponent<BoxCollider>().size = tileSize ;
						
				}
			}
		}
		
		private WorldModuleState UpdateMeshData()
		{
			// HERE WE UPDATE THE RENDERED TILES SEGMENTS AND PROPERTIES, IF NEEDED	
			displayedTilesNb=0;
			
			int i;
			for(i=0;i<nodes.Count;i++)
			{	
				// One property block is shared by all tiles and cleared per tile, so no tile
				// inherits another's properties; it is applied with SetPropertyBlock at the end of
				// each iteration.
				propBlock.Clear();
				//Gets reference to the node               
                Bounds b = Qt.GetAABB(nodes[i]);

                int nodeLvl = Qt.GetLevel(nodes[i]);

				// If we don't have a tile yet, create one
				if(tiles.Count<=i)
				{
					tiles.Add( GameObject.Instantiate(patch, b.center , Quaternion.identity) );
					tiles[i].layer = 8;
					tiles[i].transform.SetParent(transform);// children tile gameobject
					
					if(isWinter)
						tiles[i].GetComponent<MeshRenderer>().material = winterMat;
					else
						tiles[i].GetComponent<MeshRenderer>().material = summerMat;
				}
				
				tiles[i].SetActive(true);
				// Update Transform
				tiles[i].transform.position = b.center ;
				// A node 2500 wide gets localScale 250, so the patch's 10-unit collider footprint
				// covers the node exactly.
				tiles[i].transform.localScale = new Vector3(b.size.x * 0.1f, 1, b.size.z * 0.1f);
				
				// Set properties
				propBlock.SetFloat("_TrueLOD", nodeLvl);
				// Naming the tile after its node lets raycast lookups map a hit collider back to
				// the cache's node data.
				tiles[i].name=nodes[i];
				
				ZoneModule zmod;
				// Zone offset and count are set only when a ZoneModule is registered; otherwise
				// they are absent from the cleared block.
				if(BaseApplication.GetModule<ZoneModule>(out zmod))
				{
					int nbZonesToReadInDataBuffer = zmod.GetNbOfZonesToReadInHeader(nodes[i]);
					int offsetInHeaderBuffer = zmod.GetOffsetOf1stZoneInHeader(nodes[i]);
						
					propBlock.SetInt("_OffsetInHeader", offsetInHeaderBuffer );
					propBlock.SetInt("_CountInHeader", nbZonesToReadInDataBuffer);
					
					winterMat.SetBuffer("_Segments", segmentsBuffer);
					winterMat.SetBuffer("_Headers", headersBuffer);
				}
				
				SetTileAABB(tiles[i], nodes[i]);
				
				// Tiles whose node has no texture-array slot use index 0.
				if(cache.ident2texarrayMapper.ContainsKey(nodes[i])) {
					propBlock.SetFloat("_TexArrayIdx", cache.ident2texarrayMapper[nodes[i]] );
				}
				else {
					propBlock.SetFloat("_TexArrayIdx", 0);
				}
				
				displayedTilesNb++;
				tiles[i].GetComponent<MeshRenderer>().SetPropertyBlock(propBlock);
			}
			
			// disable tiles not used
			for(; i<tiles.Count; ++i)
			{
				tiles[i].SetActive(false);
			}
			
			
			
			return WorldModuleState.MeshDataJustUpdated;
		}
		
		/// <summary>
		/// Lowers the viewer by the node's maxAltitude/128 before asking the quadtree for squared
		/// distance. A node without static data uses -1000, which raises the viewer by 1000
		/// instead.
		/// </summary>
		private float SqrCameraNodeDistance_opt(string node, Vector3 viewPos)
		{
			// search de maxalt dans node
			float maxAlt = -1000;
			if(cache.nodeStaticDataDict.ContainsKey(node))
				maxAlt = cache.nodeStaticDataDict[node].maxAltitude/128f ;

			Vector3 viewPos2 = viewPos - Vector3.up*maxAlt;
			
			return Qt.SqrDistance(node, viewPos2);
		}
		
		/// <summary>
		/// Depth-first LOD selection that keeps one node per covered region. A node is kept when it
		/// is a leaf, lies behind the viewer, is beyond its own range, or is within its range but
		/// beyond the next level's; otherwise its four children are visited with half the diagonal.
		/// With ranges 1400 and 1000, the root is kept at distance 1200 and split at 900.
		/// </summary>
		private void BuildRenderSetOfNode_rec_opt(string node, int nodeLvl, float diagLength, Vector3 viewPos, Vector3 viewForward)
		{
			Bounds currentNodeAABB = Qt.GetAABB(node);
			float sqrDist = SqrCameraNodeDistance_opt(node, viewPos);
			
			// Si la node est une feuille, OU qu'elle n'est pas dans la FOV de la camera
			if(Qt.IsLeaf(node) || Vector3.Dot(currentNodeAABB.center - viewPos, viewForward) <= -diagLength   )
			{
				nodeset.Add(node);
				return;
			}
			
			float currentRange = ranges[nodeLvl];
			
			// Si on est dans le range courant
			if(sqrDist <= (currentRange*currentRange))
			{
				// Update range to next level
				int nextNodeLvl = nodeLvl + 1;
				float nextRange = ranges[ nextNodeLvl];

				if(sqrDist <= (nextRange*nextRange)) // Next LOD
				{
					float nextLodDiagLen = diagLength * 0.5f;
					
					for(int i=0;i<4;i++)
					{
						BuildRenderSetOfNode_rec_opt(Qt.GetChild(node, i), nextNodeLvl, nextLodDiagLen, viewPos, viewForward);
					}
				}
				else // Node belongs to LOD
				{
					nodeset.Add(node);
				}
			}
			// SI on est plus loin que le range courant, il n'est pas utile de le subdiviser, donc on le prend
			else
			{
				nodeset.Add(node);
			}
		}
		
		public void RegisterForActiveTilesNotification(INodeUpdateListener listener)
		{
			nodeUpdtListeners.Add(listener);
		}
		
		// -----------------------------------------------
		// --------------- GETTERS - SETTERS -------------
		// -----------------------------------------------
		
		public string GetTileNameUnder(Vector3 pos)
		{
			// Casts straight down from 10000 units above pos against the Terrain layer and returns
			// the hit collider's name, which is the node identifier of the displayed LOD tile; a
			// miss returns an empty string.
			RaycastHit hit;
			int mask = LayerMask.GetMask("Terrain");
			if (Physics.Raycast(pos + Vector3.up * 10000, -Vector3.up, out hit, Mathf.Infinity, mask))
			{		
				return hit.collider.name;
			}
			return "";
		}
		
		public TileNameAndUV GetFinestTileNameAndUVUnder(Vector3 pos)
		{
			// Descends the quadtree arithmetically, writing one quadrant digit per level: 0
			// left-top, 1 left-bottom, 2 right-top, 3 right-bottom. A point exactly on a center
			// line goes right or bottom. The loop runs while the child size is at least 10000/4096
			// ≈ 2.441; child sizes 2500, 1250 … 2500/1024 give 11 levels, filling characters 1 to
			// 11 and leaving character 0 as the root.
			float snapVertexSpace = 10000.0f/4096.0f;

			//  Start from central tile
			StringBuilder tileIndexes=new StringBuilder("000000000000",12);
			
			float x = pos.x;
			float z = pos.z;
			
			float AABBCenterPosX = 0.0f;
			float AABBCenterPosZ = 0.0f;
			
			// After each iteration previousSize is the chosen child's width and tileSize is half
			// of it, which is the offset from the parent center to the child center.
			float previousSize = 5000;
			
			float tileSize = 2500;
			
			int index=0;
			
			float[] localTexCoord =new float[2];
			
			float localX = 0;
			float localZ = 0;
			
			while(tileSize>=snapVertexSpace)
			{
				index+=1;
				previousSize = tileSize;
				tileSize = tileSize * 0.5f;
				
				// check in which subtile we are
				if(x<AABBCenterPosX) // left
				{
					localX = AABBCenterPosX - previousSize; 
				
					if(z>AABBCenterPosZ) // top
					{
						localZ = AABBCenterPosZ;
						
						// 0
						tileIndexes[index]='0';
						AABBCenterPosZ = AABBCenterPosZ + tileSize;
					}
					else // bottom
					{
						localZ = AABBCenterPosZ - previousSize;
						
						// 1
						tileIndexes[index]='1';
						AABBCenterPosZ = AABBCenterPosZ - tileSize;
					}
					
					AABBCenterPosX = AABBCenterPosX - tileSize;
				}
				else // right
				{
					localX = AABBCenterPosX;
					
					if(z>AABBCenterPosZ) // top
					{
						localZ = AABBCenterPosZ;
						// 2
						tileIndexes[index]='2';
						AABBCenterPosZ = AABBCenterPosZ + tileSize;
					}
					else // bottom
					{
						localZ = AABBCenterPosZ - previousSize;
						// 3
						tileIndexes[index]='3';
						AABBCenterPosZ = AABBCenterPosZ - tileSize;
					}
					
					AABBCenterPosX = AABBCenterPosX + tileSize;
				}
				
				// UV within the chosen child, measured from its bottom-left corner and overwritten
				// each level, so only the finest level's UV is returned. At the first level, pos
				// (100, -100) goes right-bottom with localX 0 and localZ -2500, giving UV (0.04,
				// 0.96); points beyond ±2500 give UVs outside 0..1.
				localTexCoord[0] = (x - localX) /previousSize;
				localTexCoord[1] = (z - localZ) /previousSize;
			}
			
			return new TileNameAndUV(tileIndexes.ToString(),localTexCoord[0], localTexCoord[1]);
		}
		
		public string[] GetNonLODTileNameUnder(List<Vector3> pos)
		{
			string[] names=new string[pos.Count];
			for(int i=0;i<names.Length;i++)
			{
				// Finest-level identifiers, independent of which LOD tile is displayed at each
				// point.
				names[i] = GetFinestTileNameAndUVUnder(pos[i]).name;
			}
			return names;
		}
		
		public Vector2 GetTileTexCoordsUnder(Vector3 pos)
		{
			// From 3D world pos to 2D tile uv
			RaycastHit hit;
			int mask = LayerMask.GetMask("Terrain");
			if (Physics.Raycast(pos + Vector3.up * 10000, -Vector3.up, out hit, Mathf.Infinity, mask))
			{	
				
				Transform tr = hit.transform;
				
				// The collider size times the tile's scale gives its world footprint. Adding half
				// of it to the hit's offset from the tile position and dividing gives UV 0..1 from
				// the bottom-left, provided the collider is centred on the transform in x and z. A
				// miss returns (0, 0).
				Vector3 xformedSize = hit.collider.gameObject.GetComponent<BoxCollider>().size;
				xformedSize = new Vector3(xformedSize.x * tr.localScale.x,xformedSize.y * tr.localScale.y,xformedSize.z * tr.localScale.z);
				
			    Vector3 boundsLocalHitPos = hit.point - tr.position + ((xformedSize )* .5f);
			    Vector2 texCoord = new Vector2(boundsLocalHitPos.x / xformedSize.x, boundsLocalHitPos.z/ xformedSize.z);
			    
			   	return texCoord;	
			}
			return Vector2.zero;
		}
		
		public RaycastHit GetRaycastHitFromTileUnder(Vector3 pos)
		{
			// From 3D world pos to 2D tile uv
			RaycastHit hit=new RaycastHit();
			int mask = LayerMask.GetMask("Terrain");
			// The hit is returned whether or not the ray hit anything; on a miss it is a default
			// RaycastHit.
			Physics.Raycast(pos + Vector3.up * 10000, -Vector3.up, out hit, Mathf.Infinity, mask);
			return hit;
		}
		
		public float[] GetAltitudeFromGround_deprec(Vector3[] pos)
		{
			float[] realworldAltitude=new float[pos.Length];
			for(int i=0; i<pos.Length; ++i)
			{
				// Samples each point through the single-point overload, using raycasts and
				// streamed data, unlike the array overload below, which reads heightmap files.
				realworldAltitude[i]= GetAltitudeFromGround(pos[i]);
			}
			return realworldAltitude;
		}
		
		public float[] GetAltitudeFromGround(Vector3[] pos)
		{
			float[] realworldAltitude=new float[pos.Length];
			Vector3[] altitudedPos = VerticalProjectPositionsOnTerrain(pos);


			for(int i=0; i<pos.Length; ++i){
				// Projected ground heights are clamped at 0 and are 0 where no heightmap exists,
				// so such points return pos.y.
				realworldAltitude[i]= pos[i].y - altitudedPos[i].y;
			}
			return realworldAltitude;
		}
		
		public float GetAltitudeFromGround(Vector3 pos)
		{
			// Uses the displayed tile under pos and its streamed elevation bytes, so the result
			// follows the current LOD. A tile missing from either cache dictionary returns pos.y
			// as is. Unlike the projection methods, the ground height here is not clamped at 0.
			Vector2 tileUV = GetTileTexCoordsUnder(pos);
			string tilename = GetTileNameUnder(pos);
			
			
			// the cache knows where the tile is on disk. open it
			if(cache.nodeStaticDataDict.ContainsKey(tilename) &&
				cache.nodeStreamedElevationDataDict.ContainsKey(tilename) )
			{
				byte[] elevData = cache.nodeStreamedElevationDataDict[tilename];
				int index;
				if(cache.mntSideSize == 67)
				{
					// Row-major 16-bit samples, two bytes each; rows decrease as v increases, and
					// on the 67 grid a one-sample border is skipped. UV (0.5, 0.5) gives row
					// (int)(32 + 1) = 33, column 33, index 33×67 + 33 = 2244 and byte offset 4488.
					// A raw value of 6600 decodes to (6600/6 - 1000)/128 = 0.78125.
					index =(int)((64 - tileUV.y*64) +  1)  * 67 +  (int)(tileUV.x*64 + 1);
					return  pos.y - ((BitConverter.ToUInt16(elevData, index * 2 ) / 6.0f - 1000.0f) * 1.0f/128.0f);
				}
				else
				{
					// The 65 grid has no border and no /6: UV (0.5, 0.5) gives index 32×65 + 32 =
					// 2112, and a raw value of 1128 decodes to (1128 - 1000)/128 = 1.
					index = (int)((64 - tileUV.y*64)) * 65 + (int)(tileUV.x*64 );
					 return  pos.y - ( (BitConverter.ToUInt16(elevData, index * 2 ) - 1000.0f) * 1.0f/128.0f);
				}
			}
			
			return pos.y;
		}
		
		public float[] GetTerrainAltitudeUnder(Vector3[] pos)
		{
			float[] realworldAltitude=new float[pos.Length];
			Vector3[] altitudedPos = VerticalProjectPositionsOnTerrain(pos);
			
			for(int i=0; i<pos.Length; ++i){
				// Converts projected world heights back to source units by dividing by the Scale
				// of the application's coordinate system; with Scale 1/128, a world height of 0.5
				// becomes 64.
				realworldAltitude[i]= altitudedPos[i].y / BaseApplication.GetInstance().CoordSystem.Scale;
			}
			return realworldAltitude;
		}
		
		/// <summary>
        /// get the terrain altitude under a position
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
		public float GetTerrainAltitudeUnder(Vector3 pos)
		{
			// Same raycast and streamed-data lookup as GetAltitudeFromGround, but returns the
			// ground height itself, clamped at 0, or 0 when the tile's data is missing.
			Vector2 tileUV = GetTileTexCoordsUnder(pos);
			string tilename = GetTileNameUnder(pos);

			float result = 0f;

			// the cache knows where the tile is on disk. open it
			if(cache.nodeStaticDataDict.ContainsKey(tilename) &&
				cache.nodeStreamedElevationDataDict.ContainsKey(tilename) )
			{
				byte[] elevData = cache.nodeStreamedElevationDataDict[tilename];
			  
				if(cache.mntSideSize == 67)
				{
					int index = (int)((64 - tileUV.y*64) + 1) *67 + (int)(tileUV.x*64 + 1);
					result =   (BitConverter.ToUInt16(elevData, index * 2 ) / 6.0f - 1000.0f) * 1.0f/128.0f;
				}
				else
				{
					int index = (int)((64 - tileUV.y*64)) * 65 + (int)(tileUV.x*64);
					result =   (BitConverter.ToUInt16(elevData, index * 2 ) - 1000.0f) * 1.0f/128.0f;
				}
				if(result<0)
					result=0;
			}
			
			return result;
		}
		
		public int GetTerrainMaxAltitudeUnder(Vector3 pos)
		{	
			string tilename = GetTileNameUnder(pos);
			int result = -1000;

			// the cache knows where the tile is on disk. open it
			if(cache.nodeStaticDataDict.ContainsKey(tilename) ){
				// Returns the stored maxAltitude as is, not divided by 128; -1000 when the tile
				// under pos has no static data.
				result = cache.nodeStaticDataDict[tilename].maxAltitude;
			}
			
			return result;
		}
		
		public Vector3[] VerticalProjectPositionsOnTerrain(Vector3[] pos)
		{
			// Per-call cache of heightmap files by tile name, so each file is read at most once
			// per call however many points fall in it.
			Dictionary<string,byte[]> dict=new Dictionary<string, byte[]>();
			Vector3[] res=new Vector3[pos.Length];
			
			for(int p=0;p<pos.Length;p++)
			{
				// get finest tilename
				TileNameAndUV posTileName=GetFinestTileNameAndUVUnder(pos[p]);
				string tilename = posTileName.name;
				int index;
				if(cache.mntSideSize == 67)
				{
					index = (int)((64 - posTileName.uv[1]*64) +  1) * 67   +  (int)(posTileName.uv[0]*64 + 1);
				}
				else
				{
					index = ((int)((64 - posTileName.uv[1]*64) ) *65) + (int)(posTileName.uv[0]*64);
				}
				
         
				if(dict.ContainsKey(tilename))
				{
					if(cache.mntSideSize == 67)
					{
						res[p] = new Vector3(pos[p].x, (BitConverter.ToUInt16(dict[tilename], index * 2 ) / 6.0f - 1000.0f) * 1.0f/128.0f , pos[p].z);
					}
					else
					{
						res[p] = new Vector3(pos[p].x, (BitConverter.ToUInt16(dict[tilename], index*2) - 1000.0f) * 1.0f/128.0f , pos[p].z);
					}
					
					if(res[p].y<0)
						res[p]=new Vector3(res[p].x,0,res[p].z);
				}
				else
				{
					// the cache knows where the tile is on disk. open it
					if(cache.nodeStaticDataDict.ContainsKey(tilename) &&
						cache.nodeStaticDataDict[tilename].heightmapExistsOnDisk )
					{
						string offlineHeightPath = cache.nodeStaticDataDict[tilename].hPath;
                        
						dict.Add(tilename, File.ReadAllBytes(offlineHeightPath));
						if(cache.mntSideSize == 67)
						{
							res[p] = new Vector3(pos[p].x, (BitConverter.ToUInt16(dict[tilename], index * 2 ) / 6.0f - 1000.0f) * 1.0f/128.0f , pos[p].z);
						}
						else
						{
							res[p] = new Vector3(pos[p].x, (BitConverter.ToUInt16(dict[tilename], index * 2) - 1000.0f) * 1.0f/128.0f , pos[p].z);
						}
						
						if(res[p].y<0)
							res[p]=new Vector3(res[p].x,0,res[p].z);
					}
					else
					{
						// If not we return raw pos without processing y,
						res[p] = new Vector3(pos[p].x, 0, pos[p].z);
					}
				}
			}
				
			return res;
		}
		
		/// <summary>
		/// Reads the whole heightmap file on every call to take one sample; the array overload
		/// shares reads across points.
		/// </summary>
		public Vector3 VerticalProjectPositionsOnTerrain(Vector3 pos)
		{
			// get finest tilename
			TileNameAndUV posTileName=GetFinestTileNameAndUVUnder(pos);
			string tilename = posTileName.name;
			int index;
			if(cache.mntSideSize == 67)
			{
				index = (int)((64 - posTileName.uv[1]*64) +  1) * 67 +  (int)(posTileName.uv[0]*64 + 1);
			}
			else{
				index = ((int)(64 - posTileName.uv[1]*64) * 65 ) + (int)(posTileName.uv[0]*64);
			
			}

			// the cache knows where the tile is on disk. open it
			if(cache.nodeStaticDataDict.ContainsKey(tilename) &&
				cache.nodeStaticDataDict[tilename].heightmapExistsOnDisk )
			{
				string offlineHeightPath = cache.nodeStaticDataDict[tilename].hPath;
                
				Vector3 res;
				if(cache.mntSideSize == 67)
				{
					res = new Vector3(pos.x, (BitConverter.ToUInt16(File.ReadAllBytes(offlineHeightPath), index * 2 ) / 6.0f - 1000.0f) * 1.0f/128.0f , pos.z);

				}
				else
				{
					res = new Vector3(pos.x, (BitConverter.ToUInt16(File.ReadAllBytes(offlineHeightPath), index * 2) - 1000.0f) * 1.0f/128.0f , pos.z);

				}

				if(res.y<0)
					res=new Vector3(res.x,0,res.z);
				
				return res;
			}
			// If not we return raw pos
			return new Vector3(pos.x, 0, pos.z);
		}
		
		public Vector3 MapVector2ToTerrain(Vector2 gpsCoords)
		{
		    // The Vector2's y becomes the z coordinate, as in GPSCoordsToPosition(Vector2).
		    return GPSToWorld(new Vector3(gpsCoords.x, 0, gpsCoords.y));
		}
		
		public Vector3 GPSToWorld(Vector3 gpsCoords)
		{
			return VerticalProjectPositionsOnTerrain( GPSCoordsToPosition(gpsCoords) );	
		}
		
		public Vector3[] GPSToWorld(Vector3[] gpsCoordsArray)
		{
			Vector3[] resArray = new Vector3[gpsCoordsArray.Length];
			
			// This is what increases exec time
			for(int i=0 ; i< gpsCoordsArray.Length ; i++)
			{
				// All points are converted first so the projection can share file reads per tile.
				resArray[i] = GPSCoordsToPosition(gpsCoordsArray[i]);
			}
			
			return VerticalProjectPositionsOnTerrain(resArray);
		}
		
		public Vector3[] MapVector2ArrayToTerrain(Vector2[] gpsCoordsArray)
		{
			Vector3[] resArray = new Vector3[gpsCoordsArray.Length];
			
			// This is what increases exec time
			for(int i=0 ; i< gpsCoordsArray.Length ; i++)
			{
				resArray[i] = GPSCoordsToPosition(new Vector3( gpsCoordsArray[i].x, 0, gpsCoordsArray[i].y ));
			}
			
			return VerticalProjectPositionsOnTerrain(resArray);
		}
		
		public Vector2 GetOffset()
		{
			return Offset;
		}
		
		public float GetScale()
		{
			return Scale;
		}
		
		public Vector3 GPSCoordsToPosition(Vector2 gps)
		{
			return GPSCoordsToPosition(new Vector3(gps.x, 0, gps.y));
		}
		
		public Vector3 GPSCoordsToPosition(Vector3 gps)
		{
			// Adds Offset in x and z (Offset.y goes to z) but not in y, then scales all three;
			// WorldToGPS below is its exact inverse. A point 128 source units right of the
			// boundary's top-left maps to world x -2500 + 1 = -2499.
			float x = gps.x + Offset.x;
			float y = gps.y;
			float z = gps.z + Offset.y;
			return(new Vector3(x, y, z) * Scale);
		}
		
		public Vector3 WorldToGPS(Vector3 pos)
		{
			float x = pos.x / Scale - Offset.x;
			float y = pos.y / Scale;
			float z = pos.z / Scale - Offset.y;
			
			return(new Vector3(x, y, z));
			
		}
		
		public Vector3[] WorldToGPS(Vector3[] pos)
		{
			Vector3[] res=new Vector3[pos.Length];
			for(int i=0;i<pos.Length;i++)
			{
				res[i] = WorldToGPS(pos[i]);
			}
			
			return res;
		}

		public void SetMode(int pIndex)
		{
			// Mode indices: 0 shows the module, 1 hides it, 2 switches to summer materials, 3 to
			// winter; other values do nothing.
			switch(pIndex)
			{
			case 0:
				Activate();
				return;
			case 1:
				Deactivate();
				return;
			case 2:
				SetSummerMode();
				return;
			case 3:
				SetWinterMode();
				return;
			default:
				return;
			}
		}
		
		// winter
		public void SetWinterMode()
		{			
			// Repeat calls return early; tiles created later pick their material from isWinter in
			// UpdateMeshData.
			if(isWinter) return;
			
			
			for(int i=0;i<tiles.Count;i++)
				tiles[i].GetComponent<MeshRenderer>().material = winterMat;
			
			isWinter=true;
			Debug.Log("winter is coming");
		}
		
		// back to normal
		public void SetSummerMode()
		{
			Debug.Log("WorldModule.SetSummerMode()");
			// Unlike SetWinterMode, this reassigns every tile's material even if summer is already
			// active.
			isWinter=false;
			
			for(int i=0;i<tiles.Count;i++)
				tiles[i].GetComponent<MeshRenderer>().material = summerMat;
		}
		
		public List<GameObject> GetTiles()
		{
			return tiles;	
		}

		public RaymarchingResultStruct RaymarchTiles(List<RaymarchingStruct> tilesToRaymarch, float epsilon, int stepNumber)
		{			
			// Walks the tiles in list order, which RaycastOnTerrain fills nearest first, and
			// returns at the first sample whose height above the streamed ground is below epsilon.
			// Samples are start + i·step for i from 0 to stepNumber-1, so the end point is never
			// tested, and a hit is reported half a step back. A 40-unit segment with 40 steps has
			// step 1, so a hit at i = 7 returns the point 6.5 units from start.
			for(int t=0; t<tilesToRaymarch.Count; t++)
			{		
				RaymarchingStruct currentRaymarch=tilesToRaymarch[t];
				
				string tname = currentRaymarch.tileGameObject.name;
				
				// Vec3
				Vector3 curStart, dir;
			
				curStart = currentRaymarch.start ;
				dir = currentRaymarch.end - currentRaymarch.start ;
				float stepAmount = dir.magnitude / stepNumber;
				dir.Normalize();
			
				// Test first vert before marching loop !
				if(GetAltitudeFromGround(curStart) < epsilon)
				{
					return new RaymarchingResultStruct(tilesToRaymarch[t].tileGameObject,curStart);
					
				}
				else
				{
					
					
					Vector3 currentPos;
					
					for(int i=0; i<stepNumber; i++)
					{
						currentPos = curStart + (dir * i * stepAmount);
						
						if( GetAltitudeFromGround(currentPos) < epsilon)
						{
							return new RaymarchingResultStruct(tilesToRaymarch[t].tileGameObject,currentPos+ dir * stepAmount * -0.5f);
						}
					}
				}
			}
		
			// If not anything nearby is found
			if(tilesToRaymarch.Count >0)
				return new RaymarchingResultStruct(tilesToRaymarch[tilesToRaymarch.Count-1].tileGameObject, tilesToRaymarch[tilesToRaymarch.Count-1].end); 
			else
				return new RaymarchingResultStruct();
		}
		
		void OnApplicationQuit() 
		{
			// be sure to release the buffer, otherwise you will experience strange bugs
			segmentsBuffer.Release();
            headersBuffer.Release();
		}
		
		public bool RaycastOnTerrain(Ray ray, out Vector3 collisionPoint)
		{
			// The tile is dropped through a discard out parameter.
			return RaycastOnTerrain(ray, out collisionPoint, out _);
		}

		public bool RaycastOnTerrain(Ray ray, out Vector3 collisionPoint, out GameObject tile)
		{
			int mask = LayerMask.GetMask("Terrain");	
			// RaycastAll returns hits in no particular order, so they are sorted by distance to
			// raymarch the nearest tiles first.
			RaycastHit[] hits = Physics.RaycastAll(ray,10000f,mask, QueryTriggerInteraction.Ignore);
			RaycastHit[] hitsInTile;
			Array.Sort(hits, CompareHits);
			
			// raymarchList is a shared field, cleared and refilled on every call.
			raymarchList.Clear();
			
			for(int i=0; i<hits.Length; i++)
			{
				
				// Layer 8 is the layer UpdateMeshData puts tiles on.
				if(hits[i].transform.gameObject.layer==8)
				{
					if(selectionEntryDummy != null)
					{
						selectionEntryDummy.position = hits[i].point;
					}
					
					if(selectionExitDummy != null)
					{
						// We put the point far forward in the direction of the hit ray 
						
						Vector3 exitStartPoint = ray.GetPoint(10000f);
						Vector3 exitRayDir = ray.direction * -1.0f;
						
						Ray exitRay = new Ray(exitStartPoint, exitRayDir);
						
						hitsInTile = Physics.RaycastAll(exitRay,10000f,mask, QueryTriggerInteraction.Ignore);
						
						if(hitsInTile.Length >0 )
						{
							for(int j=0; j<hitsInTile.Length; j++)
							{
								if((hitsInTile[j].transform.gameObject.name) == (hits[i].transform.gameObject.name))
								{
									selectionExitDummy.position = hitsInTile[j].point;
									raymarchList.Add(new RaymarchingStruct(hits[i].transform.gameObject, hits[i].point, hitsInTile[j].point));
								}
							}
						}
					}
				}
			}

			// With epsilon 0 and 40 steps per tile, a sample counts as ground once it lies below
			// the terrain height under it.
			RaymarchingResultStruct?  pointOnSurface = RaymarchTiles(raymarchList,0.0f, 40);
			
			collisionPoint = Vector3.zero;
			tile = null;

			// The nullable always holds a value here; a null tile means nothing was hit.
			if(pointOnSurface.Value.tileGameObject != null)
			{
				Vector3 pointOnTerrain = pointOnSurface.Value.point;

				raymarchedCollision.position = pointOnTerrain;

				collisionPoint = pointOnSurface.Value.point;
				tile = pointOnSurface.Value.tileGameObject;
				return true;
				
			}
			else
            {
				return false;
            }
			
		}
		
				
		/// <summary>
		/// Orders hits by ascending distance for Array.Sort.
		/// </summary>
		public int CompareHits(RaycastHit x, RaycastHit y)
	    {
			return x.distance.CompareTo(y.distance);
	    }
	}
}
