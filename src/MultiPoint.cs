/*
 * Places one billboard marker per coordinate of a multi-point feature, all parented under a single
 * container object. LoadObject reads the coordinate pairs and converts them to world positions,
 * which CreateGameObject then uses, so LoadObject must run first. CreateGameObject builds the
 * markers once and then applies the normal mode. SetMode, SetImageSelected and SetImageUnselected
 * swap the texture on every marker between the plain and the selected image from the style. The
 * marker tint comes from the style's poi_color entry when the style has one.
 */
using UnityEngine;
using SimpleJSON;


public class MultiPoint : Point
{
    /// <summary>
    /// World positions, index-aligned with MultiGPSCoord when filled by LoadObject.
    /// </summary>
    public Vector3[] MultiWorldCoordinates { get; set; }
    const string cImgTag = "poi";
    const string cImgSelectedTag = "poi_selected";
    public Vector3[] MultiGPSCoord { get; set; }
    /// <summary>
    /// One marker instance per coordinate, created by CreateGameObject; the image and mode methods
    /// loop over this array, so the markers must exist first.
    /// </summary>
    GameObject[] mPOIGOs;
    Color baseColor = Color.white;
    
    public MultiPoint ()
    {
    }

    public MultiPoint (DataNode pNode, Vector3[] pWorldPosition)
    {
        MultiWorldCoordinates = pWorldPosition;
        Data = pNode;        
        mStyle = Data.Behaviour.WorldStyle;
    }

    public override void LoadObject(JSONNode lRoot)
    { 
        // Each coordinate entry is read as a pair: element 0 goes to x, element 1 goes to z, and y
        // stays 0. For example [5.2, 45.1] becomes (5.2, 0, 45.1).
        MultiGPSCoord = new Vector3[lRoot[cCoordinatesTag].Count];
        for(int i = 0 ; i < MultiGPSCoord.Length ; ++i)
        {
            MultiGPSCoord[i] = new Vector3 (lRoot[cCoordinatesTag][i][0].AsFloat, 0, lRoot[cCoordinatesTag][i][1].AsFloat);
        }
        // Converted in one batch, so index i of the world array matches index i of the GPS array.
        MultiWorldCoordinates = BaseApplication.GetInstance().CoordSystem.GPSToWorld(MultiGPSCoord); 
    }

    public override GameObject CreateGameObject(AMapModule pModule)
    {
        // The guard makes repeated calls return the same container without building markers again.
        if (mGO == null)
        {
            mPOIGOs = new GameObject[MultiGPSCoord.Length];
            RefModule = pModule;
            mGO = new GameObject ("MultiPoint_" + Data.Id);
            for(int i = 0 ; i < MultiGPSCoord.Length ; ++i)
            {
                mPOIGOs[i] = Object.Instantiate (Resources.Load<GameObject> ("billPOI"));
                // Links the marker's selectable child back to this object, so a pick on any marker
                // resolves to the whole multi-point.
                mPOIGOs[i].GetComponentInChildren<PritetroSelectable>().mapObj = this;
                mPOIGOs[i].name = Data.Name;
                if (Data.Behaviour.WorldStyle.InfoExist ("poi_color"))
                {
                    // baseColor is set only when the style defines "poi_color"; otherwise it keeps
                    // its default, white, which SetImageUnselected then applies.
                    baseColor = Data.Behaviour.WorldStyle.GetColor ("poi_color", true);
                    mPOIGOs[i].GetComponentInChildren<Renderer>().material.color = baseColor;
                }
                mPOIGOs[i].transform.position = MultiWorldCoordinates[i];
                mPOIGOs[i].transform.parent = mGO.transform;
            }
            // Applies the plain texture to the markers just built; SetMode returns early while mGO
            // is null, so it must run after the container exists.
            SetMode (eMODE.NORMAL);
        }
        return mGO;
    }
           
    public override void SetImageSelected()
    {
        if (mStyle != null)
        {
            for(int i = 0 ; i < mPOIGOs.Length ; ++i)
            {
                // The color is reset to white, which leaves the selected texture untinted;
                // SetImageUnselected restores baseColor.
                mPOIGOs[i].GetComponentInChildren<MeshRenderer>().material.mainTexture = mStyle.GetTexture2D (cImgSelectedTag, true);
                mPOIGOs[i].GetComponentInChildren<MeshRenderer>().material.color = Color.white;
            }
        }
    }

    public override void SetImageUnselected()
    {
        if (mStyle != null)
        {
            for(int i = 0 ; i < mPOIGOs.Length ; ++i)
            {
                mPOIGOs[i].GetComponentInChildren<MeshRenderer>().material.mainTexture = mStyle.GetTexture2D (cImgTag, true);
                mPOIGOs[i].GetComponentInChildren<MeshRenderer>().material.color = baseColor;
            }
        }
    }

    public override bool JSONNodeIsValidToCreateInstance(JSONNode pRoot)
    {
        return pRoot[cTypeTag].Value == "MultiPoint";
    }

    /// <summary>
    /// Unlike the two image methods, this only swaps textures and leaves the material color as it
    /// is. Any mode other than SELECTED gets the plain texture.
    /// </summary>
    public override void SetMode(int mode)
    {
        if (mStyle == null)
        {
            Debug.LogWarning(string.Format("The data named {0} (id:{1}) has not style", Data.Name, Data.Id));
            return;
        }
        if (mGO == null)
        {
            Debug.LogWarning(string.Format("The data named {0} (id:{1}) hasn't gameObject created", Data.Name, Data.Id));
            return;
        }
        switch (mode)
        {
            case eMODE.SELECTED:
                for(int i = 0 ; i < mPOIGOs.Length ; ++i)
                {
                    mPOIGOs[i].GetComponentInChildren<MeshRenderer>().material.mainTexture = mStyle.GetTexture2D(cImgSelectedTag, true);
                }
                break;
            default:
                for(int i = 0 ; i < mPOIGOs.Length ; ++i)
                {
                    mPOIGOs[i].GetComponentInChildren<MeshRenderer>().material.mainTexture = mStyle.GetTexture2D(cImgTag, true);
                }
                break;
        }
    }

    /// <summary>
    /// The camera position is computed from all marker positions together.
    /// </summary>
    public override Vector3 GetCamPositionToViewObject()
    {
        return BaseApplication.GetInstance().CameraMgr.CenteringCoordsOn(MultiWorldCoordinates);
    }
}
