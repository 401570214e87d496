/*
 * Represents a single map point read from JSON and shown as a billboard marker. LoadObject keeps
 * the raw coordinates in GPSCoord and resets WorldCoordinates to zero. The world position is
 * written later, before the marker is placed, by the module that converts coordinates.
 * CreateGameObject instantiates the billPOI prefab once, links its selectable component back to
 * this point and applies the normal texture. Selection is shown only by swapping the texture of
 * the first MeshRenderer in the marker between the poi and poi_selected style entries.
 */
using SimpleJSON;
using UnityEngine;

public class Point : MapObject
{
    private const string cImgTag = "poi";
    private const string cImgSelectedTag = "poi_selected";
    
    /// <summary>
    /// Position 3D dans le monde de l'application Unity.
    /// </summary>
    public Vector3 WorldCoordinates { get; set; }
    
    /// <summary>
    /// Position en mètre sur la carte par rapport au coving.
    /// </summary>
    public Vector3 GPSCoord { get; set; }

    public Point() { }

    public Point(DataNode pNode, Vector3 pWorldPosition)
    {
        this.WorldCoordinates = pWorldPosition;
        Data = pNode;
        
        mStyle = Data.Behaviour.WorldStyle;
    }
    public override void LoadObject(JSONNode lRoot)
    {
        WorldCoordinates = new Vector3();
        // The first coordinate goes to x and the second to z, with y fixed at 0, so [12, 34]
        // becomes (12, 0, 34).
        GPSCoord = new Vector3(lRoot[cCoordinatesTag][0].AsFloat, 0, lRoot[cCoordinatesTag][1].AsFloat);
    }

    public override GameObject CreateGameObject(AMapModule pModule)
    {
        // Later calls return the existing GameObject and leave RefModule unchanged.
        if(mGO == null)
        {
            RefModule = pModule;

            mGO = Object.Instantiate(Resources.Load<GameObject>("billPOI"));
            mGO.GetComponentInChildren<PritetroSelectable>().mapObj = this;
            mGO.name = Data.Name;
			
            // eMODE.NORMAL falls into the default branch of SetMode, which applies the unselected
            // texture.
            SetMode(eMODE.NORMAL);
        }

        return mGO;
    }

    public virtual void SetImageSelected()
    {
        // Does nothing without a style. With a style, mGO must already exist, so CreateGameObject
        // has to run first.
        if (mStyle != null)
        {
            mGO.GetComponentInChildren<MeshRenderer>().material.mainTexture
                = mStyle.GetTexture2D(Point.cImgSelectedTag);
        }
    }

    public virtual void SetImageUnselected()
    {
        if (mStyle != null)
        {
            mGO.GetComponentInChildren<MeshRenderer>().material.mainTexture
                = mStyle.GetTexture2D(Point.cImgTag);
        }
    }

    public override bool JSONNodeIsValidToCreateInstance(JSONNode pRoot)
    {
        // Accepts either a nested geometry type or a top-level type equal to cType_Point.
        return pRoot[cGeometryTag][cTypeTag].Value == cType_Point ||
				pRoot[cTypeTag].Value == cType_Point;
    }

    public override void SetMode(int mode)
    {
        if (mStyle == null)
        {
            Debug.LogWarning(string.Format("The data named {0} (id:{1}) has not style", Data.Name, Data.Id));
            return;
        }

        if (mGO == null)
        {
            Debug.LogWarning(string.Format("The data named {0} (id:{1}) hasn't gameObject created", Data.Name, Data.Id ));
            return;
        }

        // Only SELECTED picks the selected image; every other mode value shows the normal one.
        switch (mode)
        {
            case eMODE.SELECTED :            
                // On applique l'image sélectionnée
                mGO.GetComponentInChildren<MeshRenderer>().material.mainTexture
                    = mStyle.GetTexture2D(Point.cImgSelectedTag);
            break;

            default :
                // On applique l'image
                mGO.GetComponentInChildren<MeshRenderer>().material.mainTexture
                    = mStyle.GetTexture2D(Point.cImgTag);
            break;
        }
    }
    
    public override Vector3 GetCamPositionToViewObject()
    {
        return BaseApplication.GetInstance().CameraMgr.CenteringCoordsOn(WorldCoordinates, ConfigurationManager.GetPOVDist());
    }

	public override Vector3 GetCamPositionToViewObject (string url = "")
	{
        // A non-empty url first asks the POV module for a stored camera position. When it has
        // none, the default framing around WorldCoordinates at the configured distance is used.
        if (url != "")
		{
			POVModule povMod;
			BaseApplication.GetModule(out povMod);
			Vector3 pos;
			if (povMod.GetPosForURL(url, out pos))
				return pos;
		}
		
		return GetCamPositionToViewObject();
	}
}
