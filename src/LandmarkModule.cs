/*
 * Loads the landmark records listed in a JSON file, keeps those of the configured departments,
 * links each to its nearby landmarks and, every frame, decides which ones to show around the
 * camera. Setup resolves the camera and coordinate system, then LoadInfos parses the file,
 * converts positions to world space, reads the per-department neighbour files in LoadNeighbours
 * and builds one LandmarksGroup per department; init is set only after all of that. UpdateModule
 * then fades each landmark's alpha in or out and hands each department's array to its group. With
 * generateStructure on, it instead computes neighbour pairs itself and writes the files that
 * LoadNeighbours reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class LandmarkModule : MonoBehaviour, IModule
{
    /// <summary>
    /// When true, LoadLandmark keeps every department, positions stay unconverted, SetNeighbours
    /// writes the neighbour files, and Update stops calling UpdateModule.
    /// </summary>
    private bool generateStructure = false;

    /// <summary>
    /// Divides the view radius in UpdateModule to give lMaxDistance, so a higher density shrinks
    /// the spacing a landmark needs from more populous visible neighbours and lets more of them
    /// show.
    /// </summary>
    [Range(0,1)]
    public float density = 0.5f;

    /// <summary>
    /// Department ids from ConfigurationManager; LoadLandmark filters on them and LoadNeighbours
    /// uses them as the only dictionary keys and file names, so they must cover every loaded
    /// landmark's dpt.
    /// </summary>
    private string[] selectedDepartement;

    private const string cLandmarkPrefab   = "landmark_prefab";
	private const string cLandmarksFile    = "landmarks/landmarks_france.json";
	public const string  cLandmarksSpriteFolder = "landmarks_textures";
    private const string cCoordsTag        = "coords";
	private const string cTextureTag       = "picture";
	private const string cImportantTag     = "important";
	private const string cPopTag           = "population";
	private const string cRegionTag        = "id_region";
	private const string cDptTag           = "id_departement";
	private const string cCommuneIdTag     = "id_commune";
	private const string cNameTag          = "nom";
    private const string cAltitudeTag      = "altitude";

	/// <summary>
	/// Distance threshold in the file's raw coordinates, used only by SetNeighbours, which runs
	/// before any GPSToWorld conversion.
	/// </summary>
	private const int cNeighboursDistance  = 15000;

    private const string pritetroPath = "http://media-server.example/App/Projets/";

    /// <summary>
    /// Every landmark kept by LoadLandmark, in file order; GPSToWorld results are written back by
    /// index, so the order must not change in between.
    /// </summary>
    private List<Landmark>                          mLandmarksList = new List<Landmark>();
    /// <summary>
    /// Department id to its group; the keys match those of mLandmarksByDpt, which UpdateModule
    /// relies on when looking groups up.
    /// </summary>
    private Dictionary<string, LandmarksGroup>      mGrpByDpt = new Dictionary<string, LandmarksGroup>();
    private CameraManager                           cam;
    private ICoordinatesSystem                      coordSys;
    /// <summary>
    /// Per department, the landmark array that is also handed to that department's group;
    /// UpdateModule passes the same array back each frame, so index i in both places names the same
    /// landmark.
    /// </summary>
    private KeyValuePair<string, Landmark[]>[]      mLandmarksByDpt;
    /// <summary>
    /// Horizontal plane at y = 0, used as the ground for every camera ray.
    /// </summary>
    private Plane                                   mPlane = new Plane(Vector3.up, new Vector3(0.0f, 0.0f, 0.0f));

    /// <summary>
    /// Set at the end of Setup; until then UpdateModule returns at once, since mLandmarksByDpt and
    /// mGrpByDpt are not filled yet.
    /// </summary>
    private bool    init;
    /// <summary>
    /// Per-frame working values, overwritten on each UpdateModule call.
    /// </summary>
    private Vector3 lCamCenterOnMap;
    private float   lZoom;
    private float   lRadius;
    private float   lMaxDistance;
    private float   lZoomMax;
    private float   lZoomPercent;
    private bool    mShow;
    private float   lDist;

    public void Activate()
    {
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    /// <returns>
    /// Return true if module need to be restart (turn off/on),
    /// else no effect
    /// </returns>
    public bool SetMode(int pMode)
    {
        return false;
    }

    /// <summary>
    /// Resolves the camera and coordinate system first because LoadInfos and the per-frame code
    /// both read them.
    /// </summary>
    public IEnumerator Setup( List< DataNode > pNode = null )
    {
        cam = BaseApplication.GetInstance().CameraMgr;
        coordSys = BaseApplication.GetInstance().CoordSystem;
        yield return StartCoroutine(LoadInfos());

        init = true;
    }

    /// <summary>
    /// Returns the walker's position while a SimulationModule is playing; otherwise the point where
    /// the camera's forward ray meets the ground plane. If that ray runs parallel to the plane,
    /// Raycast leaves enter at 0 and the camera's own position is returned.
    /// </summary>
    private Vector3 CamCenterOnMap()
    {
        SimulationModule sim;

        if( BaseApplication.GetModule<SimulationModule>(out sim) && sim.isPlaying)
        {
            return sim.walker.transform.position;
        }
        
        Vector3 l_camfwd = cam.transform.forward;
        Ray l_ray = new Ray( cam.transform.position, l_camfwd );
        float l_enter = 0;
        mPlane.Raycast(l_ray, out l_enter);
        return cam.transform.position + l_camfwd * l_enter;
    }

    /// <summary>
    /// Ground distance between the focus point and the hit of the ray that cam builds for screen
    /// point (0, 0.5); a miss is only logged.
    /// </summary>
    private float Radius()
    {
        Ray l_ray = cam.ScreenPointToRay(new Vector3(0, 0.5f, 0));
        float l_Enter = 0;
        if (mPlane.Raycast(l_ray, out l_Enter) == false)
        {
            Debug.Log("Fail with Radius in LandmarkModule");
        }

        return Vector3.Distance(cam.transform.position + l_ray.direction.normalized * l_Enter, CamCenterOnMap());
    }


    /// <summary>
    /// Runs once per frame. For each landmark inside twice the Radius, or flagged important, it
    /// decides visibility and moves alpha up or down by the frame time; others only fade out. Each
    /// department's array then goes to its group so the texture shows the new alphas.
    /// </summary>
    public void UpdateModule()
    {
        if(init == false)
        {
            return;
        }

        lCamCenterOnMap = CamCenterOnMap();
        lZoom = Vector3.Distance(lCamCenterOnMap, cam.transform.position);
        lRadius = Radius() * 2;
        // Worked example: Radius 50 gives lRadius 100; with density 0.5, lMaxDistance is 200; a
        // zoom of 200 against lZoomMax 800 gives lZoomPercent 0.25.
        lMaxDistance = lRadius / density;
        lZoomMax = 800.0f;
        lZoomPercent = lZoom / lZoomMax;

        for (int i = 0; i < mLandmarksByDpt.Length; ++i)
        {
            for (int j = 0; j < mLandmarksByDpt[i].Value.Length; ++j )
            {
                // Squared horizontal distance from the focus point, so it is compared to lRadius
                // squared without a square root; height is ignored.
                lDist = (lCamCenterOnMap.x - mLandmarksByDpt[i].Value[j].worldPos.x) * (lCamCenterOnMap.x - mLandmarksByDpt[i].Value[j].worldPos.x)
                      + (lCamCenterOnMap.z - mLandmarksByDpt[i].Value[j].worldPos.z) * (lCamCenterOnMap.z - mLandmarksByDpt[i].Value[j].worldPos.z);
                if (lDist < lRadius * lRadius || mLandmarksByDpt[i].Value[j].important)
                {
                    mShow = true;
                    // Below zoom 350 every candidate can show, though non-important ones may be
                    // hidden by neighbours; at 350 or more only important landmarks show.
                    if (lZoom < 350.0f)
                    {
                        if (!mLandmarksByDpt[i].Value[j].important)
                        {
                            // The exclusion distance grows with how far out the landmark lies.
                            // Continuing the example, a landmark 50 from the focus has lDist 2500,
                            // ratio 0.25, so lDistance = 200 × 0.25 × 0.25 = 12.5; near the centre
                            // the ratio never drops below 0.1.
                            float lDistance = lMaxDistance * (Mathf.Clamp(lDist / (lRadius * lRadius), 0.1f, 1.0f) * lZoomPercent);
                            for (int k = 0; k < mLandmarksByDpt[i].Value[j].Neighbours.Length; ++k)
                            {
                                // Hidden when any visible neighbour at least as populous lies
                                // closer than lDistance. Neighbours earlier in this frame's loop
                                // already carry this frame's isVisible, later ones still carry
                                // last frame's.
                                if (mLandmarksByDpt[i].Value[j].Neighbours[k].landmark.isVisible
                                    && mLandmarksByDpt[i].Value[j].Neighbours[k].landmark.population >= mLandmarksByDpt[i].Value[j].population
                                    && mLandmarksByDpt[i].Value[j].Neighbours[k].distance < lDistance)
                                {
                                    mShow = false;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        mShow = mLandmarksByDpt[i].Value[j].important;
                    }

                    if (mShow)
                    {
                        // Alpha changes by the frame time, so a full fade takes about a second
                        // whatever the frame rate.
                        mLandmarksByDpt[i].Value[j].alpha += Time.deltaTime;
                    }
                    else
                    {
                        mLandmarksByDpt[i].Value[j].alpha -= Time.deltaTime;
                    }
                    mLandmarksByDpt[i].Value[j].isVisible = mShow;
                }
                else
                {
                    mLandmarksByDpt[i].Value[j].alpha -= Time.deltaTime;
                    mLandmarksByDpt[i].Value[j].isVisible = false;
                }
                // With the lower bound at -0.2, a landmark starting to fade in stays at or below
                // zero for up to 0.2 seconds.
                mLandmarksByDpt[i].Value[j].alpha = Mathf.Clamp(mLandmarksByDpt[i].Value[j].alpha, -0.2f, 1.0f);
            }

            // The group was built from this same array, so pixel i of its texture tracks element
            // i.
            mGrpByDpt[mLandmarksByDpt[i].Key].UpdateLandmarks(mLandmarksByDpt[i].Value);
        }
    }

    /// <summary>
    /// Skipped in generateStructure mode, where mLandmarksByDpt and the groups are never built.
    /// </summary>
    void Update()
    {
        if (!generateStructure)
        {
            UpdateModule();
        }
    }


    /// <summary>
    /// Resolves the JSON path through MediaManager and logs an error if the file is absent. The
    /// parsing loop yields a frame now and then so progress can be shown. Groups are created last
    /// because they need both the converted positions and mLandmarksByDpt, which LoadNeighbours
    /// fills.
    /// </summary>
    private IEnumerator LoadInfos()
    {
        Vector2 lOffset = coordSys.Offset;
        string lFile = Path.Combine(pritetroPath,cLandmarksFile);
        lFile = MediaManager.GetInstance().GetFile(lFile);
        if (File.Exists(lFile))
        {
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            JSONNode lMain = JSON.Parse(File.ReadAllText(lFile));
            stopWatch.Stop();
            Debug.Log("JSON PARSE : " + stopWatch.ElapsedMilliseconds);
            yield return null;
            selectedDepartement = ConfigurationManager.GetDptLandmarks();
            lMain = lMain["cities"];
            int lMod = lMain.Count / 10;
            LoadingManager.SetSecondCompletion(0.0f);
            

            for (int i = 0; i < lMain.Count; ++i )
            {
                LoadLandmark(lMain[i], lOffset);
                // Fires when i modulo a tenth of the count equals 500: with 20000 cities lMod is
                // 2000, so progress is reported at i = 500, 2500, 4500 and so on.
                if( (i % lMod == 500))
                {
                    LoadingManager.SetSecondCompletion(i / (float)lMain.Count);
                    yield return null;
                }
            }

            if (generateStructure)
            {
                yield return StartCoroutine(SetNeighbours());
            }
            else
            {
                // Converts all positions in one GPSToWorld batch and writes each result back at
                // the same index of mLandmarksList.
                Vector3[] lWorldPoses = mLandmarksList.Select(land => (land.worldPos)).ToArray();
                Vector3[] lLocalPoses = coordSys.GPSToWorld(lWorldPoses);
                for (int i = 0; i < mLandmarksList.Count; ++i)
                {
                    mLandmarksList[i].worldPos = lLocalPoses[i];
                }

                yield return StartCoroutine(LoadNeighbours());

                yield return StartCoroutine(CreateLandmarksGroup());
            }

        }
        else
        {
            Debug.LogError("File not found : " + lFile);
        }
    }



    /// <summary>
    /// Creates one group per department under this object, one per frame; each group builds its
    /// meshes in its own Start.
    /// </summary>
    private IEnumerator CreateLandmarksGroup()
    {
        mGrpByDpt = new Dictionary<string, LandmarksGroup>();
        foreach (var kv in mLandmarksByDpt)
        {
            LandmarksGroup lGroup = LandmarksGroup.CreateLandmarksGroup(kv.Key, kv.Value);
            lGroup.transform.parent = transform;
            mGrpByDpt.Add(kv.Key, lGroup);
            yield return null;
        }
    }

    /// <summary>
    /// Skips nodes whose department is not selected, unless generateStructure is on. coords[0]
    /// becomes x, altitude y and coords[1] z; these are raw values until LoadInfos converts them.
    /// </summary>
    private void LoadLandmark(JSONNode pNode, Vector2 pCoordOffset)
    {
        if (!selectedDepartement.Contains(pNode[cDptTag].Value) && !generateStructure)
        {
            return;
        }

        Vector3 lCoord = new Vector3(pNode[cCoordsTag][0].AsFloat , pNode[cAltitudeTag].AsFloat , pNode[cCoordsTag][1].AsFloat);
        Landmark lLandmark = new Landmark();
        lLandmark.population = pNode[cPopTag].AsInt;
        lLandmark.important = (pNode[cImportantTag].AsInt == 1);
        lLandmark.landmarkName = pNode[cNameTag];
        lLandmark.worldPos = lCoord;
        lLandmark.id = pNode[cCommuneIdTag].Value;
        lLandmark.region = pNode[cRegionTag].Value;
        lLandmark.dpt = pNode[cDptTag].Value;

        mLandmarksList.Add(lLandmark);
    }

    /// <summary>
    /// Indexes the loaded landmarks by department and id, reads each selected department's
    /// neighbour file and links every landmark it lists, then flattens the index into
    /// mLandmarksByDpt. Every landmark's dpt must be a selected department or the lookup throws;
    /// LoadLandmark's filter makes that hold.
    /// </summary>
    private IEnumerator LoadNeighbours()
    {
        LoadingManager.SetSecondCompletion(0.0f);
        Dictionary< string, Dictionary<string,Landmark> > lLandmarkByDpt = new Dictionary<string,Dictionary<string, Landmark>>();
        for (int i = 0; i < selectedDepartement.Length; ++i )
        {
            lLandmarkByDpt.Add( selectedDepartement[i], new Dictionary<string, Landmark>() );
        }
        for (int i = 0; i < mLandmarksList.Count; ++i)
        {
            // A repeated id within a department keeps the first landmark and only logs the later
            // one; the coroutine yields after each landmark it adds.
            if( lLandmarkByDpt[ mLandmarksList[i].dpt ].ContainsKey( mLandmarksList[i].id ) )
            {
                Debug.Log("Error with city : " + mLandmarksList[i].id);
            }
            else
            {
                lLandmarkByDpt[ mLandmarksList[i].dpt ].Add( mLandmarksList[i].id, mLandmarksList[i] );
                LoadingManager.SetSecondCompletion(i / (float)mLandmarksList.Count);
                yield return null;
            }
        }
        
        string lFolder = Path.Combine(pritetroPath, "landmarks");

        LoadingManager.SetSecondCompletion(0.0f);
        for (int j = 0; j < selectedDepartement.Length; ++j)
        {
            string lDpt = selectedDepartement[j];

            // Each line reads id:link,link,... where each link is distance_region_dpt_id, the
            // format SetNeighbours writes.
            string[] lAllLines = System.IO.File.ReadAllLines(MediaManager.GetInstance().GetFile( Path.Combine( lFolder, "landmark_"+lDpt+".txt" ) ));
            foreach (string lLine in lAllLines)
            {
                string[] lSplit = lLine.Split(':');
                string lID = lSplit[0];
                string[] lAllLinks = lSplit[1].Split(',');
                if( lLandmarkByDpt.ContainsKey(lDpt) == false)
                {
                    Debug.LogError("fail with dpt : " + lDpt);
                    continue;
                }
                else if (lLandmarkByDpt[lDpt].ContainsKey(lID) == false)
                {
                    Debug.LogError("fail with id : " + lID);
                    continue;
                }
                for (int i = 0; i < lAllLinks.Length; ++i)
                {
                    AddNeighbour(lLandmarkByDpt[lDpt][lID], lAllLinks[i], ref lLandmarkByDpt);
                }
            }
            LoadingManager.SetSecondCompletion(j / (float)selectedDepartement.Length);
            yield return null;
        }

        // One entry per selected department, in the dictionary's enumeration order, even when no
        // landmark belongs to it.
        mLandmarksByDpt = new KeyValuePair<string, Landmark[]>[lLandmarkByDpt.Count];
        int lIndex = 0;
        foreach (var kv in lLandmarkByDpt)
        {
            mLandmarksByDpt[lIndex++] = new KeyValuePair<string, Landmark[]>(kv.Key, kv.Value.Values.ToArray() );
        }
    }


    /// <summary>
    /// Parses one distance_region_dpt_id link and adds the named landmark to
    /// pLandmark.NeighboursTmp with the distance multiplied by coordSys.Scale. Links into
    /// departments not loaded are dropped; any exception from a malformed link or unknown id is
    /// caught and that link skipped.
    /// </summary>
    private void AddNeighbour(Landmark pLandmark, string pNeighbourRef, ref Dictionary<string, Dictionary<string, Landmark>> pRef)
    {
        try
        {
            string[] lSplit = pNeighbourRef.Split('_');
            string lDpt = lSplit[2];
            string lID = lSplit[3];
            if (pRef.Keys.Contains(lDpt))
            {
                pLandmark.NeighboursTmp.Add(new NeighboursStruct(pRef[lDpt][lID], int.Parse(lSplit[0]) * coordSys.Scale));
            }
        }
        catch {}
    }



	/// <summary>
	/// Links every pair of landmarks closer than cNeighboursDistance, on both sides, then writes
	/// one file per department into the media folder. Each dequeued landmark is compared only with
	/// those still queued, so n landmarks cost n(n-1)/2 distance checks.
	/// </summary>
	private IEnumerator SetNeighbours()
    {
		LoadingManager.SetSecondCompletion(0.0f);
        Queue<Landmark> lLandmark = new Queue<Landmark>();
        List<string> lDpts = new List<string>();
        foreach (var cL in mLandmarksList)
        {
            lLandmark.Enqueue(cL);
            if (!lDpts.Contains(cL.dpt))
            {
                lDpts.Add(cL.dpt);
            }
        }
        lDpts.Add("15orov2");
        int lIndex = 0;
        while (lLandmark.Count > 0)
        {
            Landmark lCurLandmark = lLandmark.Dequeue();
            int linnerIndex = lIndex + 1;
            foreach (var sL in lLandmark)
            {
				float lDist = Vector3.Distance(sL.worldPos, lCurLandmark.worldPos);
                if (lDist < cNeighboursDistance)
                {
                    sL.NeighboursTmp.Add(new NeighboursStruct(lCurLandmark, lDist));
                    lCurLandmark.NeighboursTmp.Add(new NeighboursStruct(sL, lDist));
                }
                ++linnerIndex;
            }
            ++lIndex;
            if( lIndex % 1000 == 0)
            {
                LoadingManager.SetSecondCompletion(lIndex / (float)mLandmarksList.Count);
				Debug.Log("SetNeighbours : " + (lIndex / (float)mLandmarksList.Count).ToString("0.0%"));
                yield return null;
            }
           
        }

        LoadingManager.SetSecondCompletion(0.0f);
        Dictionary<string, StreamWriter> lAllWriters = new Dictionary<string, StreamWriter>();
        // Each department's links go to the media folder, named as LoadNeighbours reads them.
        string lFolder = MediaManager.GetInstance().MediaFolder;
        for (int j = 0; j < lDpts.Count; ++j)
        {
            lAllWriters.Add(lDpts[j], new StreamWriter(Path.Combine(lFolder, "landmark_" + lDpts[j] + ".txt")));
        }
        for (int i = 0; i < mLandmarksList.Count; ++i)
        {
            // One line per landmark: its id, a colon, then its links joined by commas; the
            // distance is rounded to a whole number so LoadNeighbours can int.Parse it.
            string lWritten = mLandmarksList[i].id + ":";
            bool lFirst = true;
            foreach (var cN in mLandmarksList[i].NeighboursTmp)
            {
                if (!lFirst)
                {
                    lWritten += ",";
                }
                lWritten += string.Format("{0}_{1}_{2}_{3}", cN.distance.ToString("0"), cN.landmark.region, cN.landmark.dpt, cN.landmark.id);
                lFirst = false;
            }
        
            // Landmarks whose department has no writer are logged and left out of every file.
            if (lAllWriters.ContainsKey(mLandmarksList[i].dpt))
            {
                lAllWriters[mLandmarksList[i].dpt].WriteLine(lWritten);
            }
            else
            {
                Debug.Log(mLandmarksList[i].dpt + " : Unknown dpt (city : " + mLandmarksList[i].id + ")");
                yield return null;
            }

            if (i % 1000 == 0)
            {
				Debug.Log("Write : " + (i / (float)mLandmarksList.Count).ToString("0.0%"));
                LoadingManager.SetSecondCompletion(i / (float)mLandmarksList.Count);
                yield return null;
            }
        }
        // Writers are closed only here, so the files are complete only once the whole loop has
        // finished.
        foreach (var writer in lAllWriters)
        {
            writer.Value.Close();
        }
		Debug.Log("Write finish");
    }

    public void UpdateLanguage()
    {
        
    }
}
