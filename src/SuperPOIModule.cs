/*
 * Merges map points that share a position into single group markers and keeps them in sync. Setup
 * allocates a grid of one-unit cells spanning x and z from -2500 to 2500. AddPOI drops each
 * non-MultiPoint node into its cell; GenerateSuperPOIs, run after the adds, groups nodes of one
 * cell lying within 0.05 units into a SuperPOI. UpdateSuperPOIs picks, per group, whether the
 * marker or its children show. Update, which needs the groups generated first, rescales markers to
 * a steady screen size, and a marker click opens SuperPOIMenu.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SuperPOIModule
{
    private const int cellSize = 1;
    const int min = -2500;
    const int max = 2500;
    const int length = 5000;

    private static SuperPOIModule mInstance;
    List<DataNode>[,] gridData;
    Dictionary<string, SuperPOI> mSuperPOIs;
    POIModule poiMng;
    Transform billboard;
    float lengthOnScreen;
    float maxfac;
    Vector3 marker1 = Vector3.zero;
    Vector3 marker2 = Vector3.zero;

    public static SuperPOIModule GetInstance()
    {
        if (mInstance == null)
        {
            mInstance = new SuperPOIModule();
        }

        return mInstance;
    }

    private SuperPOIModule()
    {
    }

    /// <summary>
    /// Allocates every list up front, 5000 x 5000 of them; it must run before AddPOI.
    /// </summary>
    public void Setup(POIModule pPOIManager)
    {
        poiMng = pPOIManager;
        gridData = new List<DataNode>[length, length];
        for (int x = 0; x < length; x++)
        {
            for (int z = 0; z < length; z++)
            {
                gridData[x, z] = new List<DataNode>();
            }
        }
    }

    /// <summary>
    /// Closes the menu when the node just navigated to is not one the menu lists, so paging through
    /// the menu's own nodes leaves it open.
    /// </summary>
    private void Instance_MenuChanged(object sender, MenuChangedEventArgs e)
    {
        if (!SuperPOIMenu.Instance.CurrentNodes.Contains(e.NewNode))
        {
            SuperPOIMenu.Instance.Close();
        }
    }

    public void AddPOI(DataNode pData, Vector3 pWorldPos)
    {
        if (pData.MapObject is MultiPoint)
        {
            return;
        }
        // The cell index comes from the position offset by -min: x = 12.7 gives (int)2512.7 =
        // 2512. Positions outside the grid are only logged.
        int x = ((int)(pWorldPos.x - min))/ cellSize;
        int z = ((int)(pWorldPos.z - min))/ cellSize;

        if (x >= 0 && z >= 0 && x < length && z < length)
        {
            gridData[x, z].Add(pData);
        }
        else
        {
            Debug.Log(x + "  --  " + z);
        }
    }

    /// <summary>
    /// Rebuilds the group table. Only nodes in the same cell are compared, so two points 0.01 apart
    /// across a cell border stay separate.
    /// </summary>
    public void GenerateSuperPOIs()
    {
        mSuperPOIs = new Dictionary<string, SuperPOI>();
        for (int x = 0; x < length; x++)
        {
            for (int z = 0; z < length; z++)
            {
                if (gridData[x,z].Count > 1)
                {
                    var listInCell = gridData[x, z];
                    var idAlreadyGrouped = new List<int>();
                    // Greedy grouping: each node not yet taken starts a group and pulls in every
                    // other untaken node within 0.05 units, a squared distance below 0.0025. A
                    // node left alone makes no group.
                    for (int i = 0; i < listInCell.Count; i++)
                    {
                        if (idAlreadyGrouped.Contains(i))
                        {
                            continue;
                        }
                        var dataList = new List<DataNode>();
                        dataList.Add(listInCell[i]);
                        for (int j = 0; j < listInCell.Count; j++)
                        {
                            if(i != j 
                                && !idAlreadyGrouped.Contains(j))
                            {
                                if((listInCell[i].MapObject.gameObject.transform.position - listInCell[j].MapObject.gameObject.transform.position).sqrMagnitude < 0.0025 )
                                {
                                    dataList.Add(listInCell[j]);
                                    idAlreadyGrouped.Add(j);
                                }
                            }
                        }
                        if (dataList.Count >= 2)
                        {
                            var sp = new SuperPOI(dataList, poiMng.transform, this);
                            // Keyed by the group's own data Url, which OnSuperPoiClicked looks up.
                            mSuperPOIs.Add(sp.data.Url, sp);
                        }
                    }
                }
            }
        }
    }

    public void UpdateSuperPOIs()
    {
        if (mSuperPOIs != null)
        {
            foreach (var sPOI in mSuperPOIs)
            {
                sPOI.Value.UpdateSuperPOI();
            }
        }
    }

    
    /// <summary>
    /// For each marker, measures how many pixels camRightOffsetVec spans at its position. The scale
    /// is divided by that span over size, but by no less than clamp. A 200 px span with size 100
    /// gives factor 2 and scale 0.5; with clamp 3, the factor is 3 and the scale 0.33.
    /// </summary>
    public void Update(Camera cam, Vector3 camRightOffsetVec, float size, float clamp)
    {
        foreach (var sPOI in mSuperPOIs)
        {
            billboard = sPOI.Value.go.transform;
            // Reset to 1 so the division below does not compound across frames.
            billboard.localScale = Vector3.one *1;
            marker1 = cam.WorldToScreenPoint(billboard.position);
            marker2 = cam.WorldToScreenPoint(billboard.position + camRightOffsetVec);

            lengthOnScreen = (marker2 - marker1).magnitude;

            maxfac = Mathf.Max(lengthOnScreen / size, clamp);

            billboard.localScale = billboard.localScale / maxfac;
        }
    }

    /// <summary>
    /// Opens the menu with only the children that were active at the last UpdateSuperPOI.
    /// </summary>
    public void OnSuperPoiClicked(MapObject pObj)
    {
        SuperPOIMenu.Instance.SetData(mSuperPOIs[pObj.Data.Url].GetActivateData(), pObj.gameObject);
    }

    class SuperPOI
    {
        public readonly Dictionary<DataNode, bool> childrenDataAndActivation;
        public readonly List<DataNode> childrenData;
        public readonly DataNode data;
        public GameObject go;
        /// <summary>
        /// Shared by all groups, so each gets a distinct SUPERPOI_ name and id.
        /// </summary>
        static int idCount = 0;
        int id;

        public SuperPOI(List<DataNode> pData, Transform pFather, SuperPOIModule pSuperModule)
        {
            id = idCount;
            childrenDataAndActivation = new Dictionary<DataNode, bool>();
            childrenData = pData;
            for (int i = 0; i < pData.Count; i++)
            {
                childrenDataAndActivation.Add(pData[i], false);
            }

            // Children must be Points. Their WorldCoordinates are averaged, so (0,0,0) and
            // (0.02,0,0) give (0.01,0,0).
            Vector3 worldV = (pData[0].MapObject as Point).WorldCoordinates;
            for (int i = 1; i < pData.Count; i++)
            {
                worldV = worldV + (pData[i].MapObject as Point).WorldCoordinates;
            }
            worldV = worldV / pData.Count;

            data = DataManager.GetInstance().CreateData(string.Concat("SUPERPOI_", idCount), null);
            idCount += 1;
            data.Behaviour.WorldStyle = Style.GetStyle("superpoi");
            data.MapObject = new Point(data, worldV);
            go = data.MapObject.CreateGameObject(pSuperModule.poiMng);
            go.transform.position = worldV;
            go.transform.SetParent(pFather);
            go.name = id.ToString();
            go.transform.localScale = Vector3.one;
            go.layer = 5;
            go.isStatic = true;
            go.GetComponentInChildren<PritetroSelectable>().OnSelectableClicked = pSuperModule.OnSuperPoiClicked;
            // Every child object moves onto the centroid, so all members stack under the marker.
            for (int i = 0; i < pData.Count; i++)
            {
                pData[i].MapObject.gameObject.transform.position = worldV;
            }
        }

        /// <summary>
        /// Records each child's activeSelf. With two or more active, the children are hidden and
        /// the marker shown; otherwise the reverse. Hiding only disables the renderer and clicks
        /// and never calls SetActive, so activeSelf keeps reflecting other code's choice. A child
        /// whose object is null keeps its last recorded flag.
        /// </summary>
        public void UpdateSuperPOI()
        {
            int activeCount = 0;
            foreach (var child in childrenData)
            {
                if (child.MapObject.gameObject != null)
                {
                    if (child.MapObject.gameObject.activeSelf)
                    {
                        activeCount++;
                    }
                    childrenDataAndActivation[child] = child.MapObject.gameObject.activeSelf;
                }
            }
            if (activeCount >= 2)
            { 
                DeactivateAllChildren();
                go.SetActive(true);
            }
            else
            {
                ActivateAllChildren();
                go.SetActive(false);
            }
        }

        /// <summary>
        /// Builds a new list on each call, so the menu clearing its copy leaves this group intact.
        /// </summary>
        internal List<DataNode> GetActivateData()
        {
            var tmpList = new List<DataNode>();
            foreach (var item in childrenDataAndActivation)
            {
                if (item.Value == true)
                {
                    tmpList.Add(item.Key);
                }
            }
            return tmpList;
        }

        /// <summary>
        /// Touches only the first Renderer and the first PritetroSelectable found under each child.
        /// </summary>
        public void DeactivateAllChildren()
        {
            for (int i = 0; i < childrenData.Count; i++)
            {
                if (childrenData[i].MapObject.gameObject != null)
                {
                    childrenData[i].MapObject.gameObject.GetComponentInChildren<Renderer>().enabled = false;
                    childrenData[i].MapObject.gameObject.GetComponentInChildren<PritetroSelectable>().isClickable = false;
                }
            }
        }
        public void ActivateAllChildren()
        {
            for (int i = 0; i < childrenData.Count; i++)
            {
                if (childrenData[i].MapObject.gameObject != null)
                {
                    childrenData[i].MapObject.gameObject.GetComponentInChildren<Renderer>().enabled = true;
                    childrenData[i].MapObject.gameObject.GetComponentInChildren<PritetroSelectable>().isClickable = true;
                }
            }
        }
    }
}
