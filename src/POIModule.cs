/*
 * Places point markers on the map and keeps them turned toward the camera. Setup converts the GPS
 * coordinates of all point nodes in one batch and creates a marker for each, with multi-points
 * under a separate MultiPoints root. It can also feed the markers to SuperPOIModule, and it yields
 * once per point to spread the work over frames and report progress. It then hides everything and
 * sets init. From then on, Update resizes every marker each frame from the Show3D flag and
 * LastTimeShow time that Show and Hide write, so those methods never toggle GameObjects. ShowAll
 * and HideAll batch their SuperPOI refresh into a single call.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class POIModule : AMapModule
{
	/// <summary>
	/// Screen scale relative to a 1920-pixel-wide display, e.g. 0.5 at 960 px. It is read once at the
	/// start of Setup.
	/// </summary>
	private float tailleEcran;
    
	private CameraManager cam;

    private Dictionary<DataNode, GameObject> allPOIs;
	/// <summary>
	/// Snapshot of the allPOIs keys taken at the end of Setup. Update iterates only this array, so
	/// nodes added to allPOIs later are not resized.
	/// </summary>
	DataNode[] poiData;
    /// <summary>
    /// Parent of the GameObjects built for MultiPoint nodes. Update walks its children and their
    /// children.
    /// </summary>
    Transform multiPointsParent;
	
    // SuperPOI
    public bool useSuperPOI;
    
    public GameObject prefabPOI;

	/// <summary>
	/// Keeps Update idle until Setup has finished and cam and poiData are set.
	/// </summary>
	private bool init = false;
    
    public override void Activate()
	{
		ShowAll();
		// On affiche le root GameObject
		gameObject.SetActive(true);
	}
	
	public override void Deactivate()
	{
		HideAll();
		// On cache le root GameObject
		gameObject.SetActive(false);
	}

    public override bool HideAll(List<DataNode> pAllNode = null)
    {
        // The flag is switched off during the loop so that each Hide skips its own UpdateSuperPOIs
        // call. It is then restored, and the refresh runs once for the whole batch.
        bool allowUseSuperPOI = useSuperPOI;
        useSuperPOI = false;
        IEnumerable<DataNode> nodeList = (pAllNode != null) ? (IEnumerable<DataNode>)pAllNode : allPOIs.Keys;

        foreach (var node in nodeList)
        {
            Hide(node);
        }

        useSuperPOI = allowUseSuperPOI;
        if (useSuperPOI)
        {
            SuperPOIModule.GetInstance().UpdateSuperPOIs();
        }

        return true;
    }

    public override bool ShowAll(List<DataNode> pAllNode = null)
    {
        // Same batching as HideAll: one SuperPOI refresh instead of one per node.
        bool allowUseSuperPOI = useSuperPOI;
        useSuperPOI = false;
        IEnumerable<DataNode> nodeList = (pAllNode != null) ? (IEnumerable<DataNode>)pAllNode : allPOIs.Keys;

        foreach (var node in nodeList)
        {
            Show(node);
        }

        useSuperPOI = allowUseSuperPOI;
        if (useSuperPOI)
        {
            SuperPOIModule.GetInstance().UpdateSuperPOIs();
        }

        return true;
    }
	
    public override IEnumerator Setup(List<DataNode> pNodes)
    {
		// Read once here, so a later change of screen width does not rescale the markers.
		tailleEcran = Screen.width / 1920f;
		var mgr = BaseApplication.GetInstance();
		var coordSys = mgr.CoordSystem;
        cam = mgr.CameraMgr;

        var multiPoints = new GameObject("MultiPoints");
        multiPointsParent = multiPoints.transform;

		var coordSysOffset = coordSys.Offset;
		
        allPOIs = new Dictionary<DataNode, GameObject>();

		if (useSuperPOI)
		{
	        SuperPOIModule.GetInstance().Setup(this);
		}

        // Indexed like pNodes. Entries for non-point nodes stay at zero and are converted too, so
        // index i still matches when the positions are read back below.
        Vector3[] positions = new Vector3[pNodes.Count];
        for (int i = 0 ; i < pNodes.Count ; i++)
        {
            var node = pNodes[i];
            if (node.MapObject != null && node.MapObject is Point)
            {
                var point = node.MapObject as Point;
                positions[i] = point.GPSCoord;
            }
        }
        positions = coordSys.GPSToWorld(positions);

        LoadingManager.SetSecondCompletion();
        for (int i = 0 ; i < pNodes.Count ; i++)
        {
            var node = pNodes[i];

            if (node.MapObject != null && node.MapObject is Point)
            {

                GameObject go;
                // MultiPoint objects are built by their own CreateGameObject and get no converted
                // position here. Plain points receive theirs before their GameObject is created.
                if (node.MapObject is MultiPoint)
                {
                    go = node.MapObject.CreateGameObject(this);
                    go.transform.SetParent(multiPointsParent);
                }
                else
                {
                    (node.MapObject as Point).WorldCoordinates = positions[i];
                    Vector3 pos = (node.MapObject as Point).WorldCoordinates;
                    go = node.MapObject.CreateGameObject(this);
                    go.transform.position = pos;
                    go.transform.SetParent(this.transform);
                }
                // Add throws if pNodes holds the same node twice.
                allPOIs.Add(node, go);

                // On applique la texture pas selected
                Unselect(node);

                // SuperPOI
                if (useSuperPOI)
                {
                    SuperPOIModule.GetInstance().AddPOI(pNodes[i], positions[i]);
                }

                // Progress is the index over the full node count: i = 50 of 200 nodes reports
                // 0.25. Non-point nodes report nothing.
                LoadingManager.SetSecondCompletion(i / (float)pNodes.Count);
                // Yields one frame per created marker, so Setup must run as a coroutine for all
                // markers to be built.
                yield return null;
            }
        }

        if (useSuperPOI)
        {
            SuperPOIModule.GetInstance().GenerateSuperPOIs();
        }


        // Au démarage, on cache tout
        HideAll();
		
		// Taken after HideAll, so every marker starts with Show3D false, which Update turns into
		// zero scale.
		poiData = allPOIs.Keys.ToArray();
		
		init = true;
	}
	
	void Update()
	{
		if (!init) return;
		
		Vector3 vectorToScreen = cam.transform.forward;
		// A world offset of 44 units along the camera's right axis. The length of its projection
		// through cam.WorldToScreenPoint tells how large a marker appears.
		Vector3 vectorToScreenHorizontal = cam.transform.right * 44f;
		
		for (int i = 0; i < poiData.Length; i++)
		{
			Transform poiTransform = poiData[i].MapObject.gameObject.transform;

			Vector3 lookTarget = poiTransform.position + vectorToScreen;
			// Aiming at the position plus the camera's forward vector gives the marker the
			// camera's forward direction, so it stays parallel to the view.
			poiTransform.LookAt(new Vector3(lookTarget.x, lookTarget.y, lookTarget.z));
			// Scale is rebuilt from 1 every frame, so the factors below never accumulate.
			poiTransform.localScale = new Vector3(1f, 1f, 1f);
			Vector3 screenPos = cam.WorldToScreenPoint(poiTransform.position);
			Vector3 screenPosRight = cam.WorldToScreenPoint(poiTransform.position + vectorToScreenHorizontal);
			float magnitude = (screenPosRight - screenPos).magnitude;

			// Markers whose 44-unit span projects longer than 11 are shrunk back to 11. A
			// projected length of 44 gives a factor of 4 and a scale of 0.25, while markers with a
			// shorter projection keep scale 1.
			if (magnitude > 11f)
			{
				float shrinkFactor = Mathf.Max(magnitude / 11f, 1f);
				poiTransform.localScale /= shrinkFactor;
			}
			
			if (poiData[i].MapObject.Show3D)
			{
				// Fade-in: the factor is 0 until LastTimeShow, then grows to 1 over 0.3 s. With
				// LastTimeShow at t + 0.1, the factor at t + 0.25 is 0.15 / 0.3 = 0.5.
				poiTransform.localScale *= Mathf.Clamp01((Time.time - poiData[i].MapObject.LastTimeShow) / 0.3f);
			}
			else
			{
				// Hidden markers are collapsed to zero scale instead of being deactivated.
				poiTransform.localScale *= 0;
			}
			
			// Applied last: on a 960-pixel-wide screen the final scale is halved.
			poiTransform.localScale *= tailleEcran;
		}

        // Children of multi-point groups get the same facing and shrinking, but no fade and no
        // screen-width factor.
        for (int groupMulti = 0; groupMulti < multiPointsParent.childCount; groupMulti++)
        {
            GameObject go = multiPointsParent.GetChild(groupMulti).gameObject;
            for (int childMulti = 0; childMulti < go.transform.childCount; childMulti++)
            {
                Transform multiPointTransform = go.transform.GetChild(childMulti);
                
                Vector3 lookTarget = multiPointTransform.position + vectorToScreen;
                multiPointTransform.LookAt(new Vector3(lookTarget.x, lookTarget.y, lookTarget.z));
                multiPointTransform.localScale = new Vector3(1f, 1f, 1f);
                Vector3 screenPos = cam.WorldToScreenPoint(multiPointTransform.position);
                Vector3 screenPosRight = cam.WorldToScreenPoint(multiPointTransform.position + vectorToScreenHorizontal);
                float magnitude = (screenPosRight - screenPos).magnitude;

                if (magnitude > 11f)
                {
                    float shrinkFactor = Mathf.Max(magnitude / 11f, 1f);
                    multiPointTransform.localScale /= shrinkFactor;
                }
            }
        }
    }

    public override bool SetMode(int pMode)
    {
        switch (pMode)
        {
            case 0:
                return Preview();

            case 1:
                return View();
        }

        return true;
    }

    public override bool Select(DataNode pNode)
    {
        if (pNode.MapObject is Point)
        {
            (pNode.MapObject as Point).SetImageSelected();
            return true;
        }

        return false;
    }

    public override bool Unselect(DataNode pNode)
    {
        if (pNode.MapObject is Point)
        {
            (pNode.MapObject as Point).SetImageUnselected();
            return true;
        }

        return false;
    }

    public override bool Show(DataNode pNode)
    {
        // Si on a ce dataNode dans la liste des POI
        if (allPOIs.ContainsKey(pNode))
        {
            pNode.MapObject.Show3D = true; 
            // The random delay of up to 0.3 s staggers the fade-in of markers shown at the same
            // time.
            pNode.MapObject.LastTimeShow = Time.time + UnityEngine.Random.Range(0f, 0.3f);
        }

        // SuperPOI
        if (useSuperPOI)
        {
            // Runs even when the node is not tracked by this module.
            SuperPOIModule.GetInstance().UpdateSuperPOIs();
        }

        return true;
    }

    public override bool Hide(DataNode pNode)
    {
        // Si on a ce dataNode dans la liste des POI
        if (allPOIs.ContainsKey(pNode))
        {
            // Si always_display n'est pas true
            if (!(pNode.FunctionNode["always_display"] != null && pNode.FunctionNode["always_display"].AsBool))
            {
                // Nodes whose function data sets always_display to true are never marked hidden
                // here.
                pNode.MapObject.Show3D = false;
                pNode.MapObject.LastTimeShow = Time.time + 0.1f;
            }
        }

        // SuperPOI
        if (useSuperPOI)
        {
            SuperPOIModule.GetInstance().UpdateSuperPOIs();
        }

        return true;
    }
}
