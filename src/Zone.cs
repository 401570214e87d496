// Map object for GeoJSON Polygon and MultiPolygon geometry: an area that the terrain shader draws from ZoneModule's buffers.
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class Zone : MapObject
{
    // Every ring of the geometry (the rings of a MultiPolygon's polygons one after the other) in
    // world coordinates, kept as given: GeoJSON rings repeat their first point at the end.
    public List<List<Vector3>> PointsList { get; set; }

    // Colour of the zone in the terrain shader; ZoneModule sets it from the style's "colorIndex".
    public int colorIndex;

    public override bool JSONNodeIsValidToCreateInstance(JSONNode pRoot)
    {
        return pRoot[cTypeTag].Value == "Polygon" || pRoot[cTypeTag].Value == "MultiPolygon";
    }

    // Coordinates are read as [x, z] with altitude 0, then converted to world space.
    public override void LoadObject(JSONNode pRoot)
    {
        PointsList = new List<List<Vector3>>();
        JSONNode lCoordinates = pRoot[cCoordinatesTag];
        if (pRoot[cTypeTag].Value == "Polygon")
        {
            PointsList.AddRange(ConfigurationManager.ConvertAllPoint(lCoordinates));
        }
        else
        {
            for (int i = 0; i < lCoordinates.Count; i++)
            {
                PointsList.AddRange(ConfigurationManager.ConvertAllPoint(lCoordinates[i]));
            }
        }
    }

    // The zone has nothing of its own to draw: the object is an empty holder, made once.
    public override GameObject CreateGameObject(AMapModule pModule)
    {
        if (mGO == null)
        {
            RefModule = pModule;
            mGO = new GameObject("Zone_" + Data.Id);
        }
        return mGO;
    }

    // Mode 1 adds the zone to ZoneModule's selection, every other mode takes it out. Does nothing
    // before CreateGameObject has set the module.
    public override void SetMode(int mode)
    {
        ZoneModule lModule = RefModule as ZoneModule;
        if (lModule == null)
            return;
        if (mode == eMODE.SELECTED)
            lModule.AddZoneSelected(Data);
        else
            lModule.RemoveZoneSelected(Data);
    }

    // A non-empty URL with a known point of view takes priority; otherwise the camera frames every
    // point of the zone.
    public override Vector3 GetCamPositionToViewObject(string url)
    {
        if (url != "")
        {
            POVModule lPOVModule;
            BaseApplication.GetModule<POVModule>(out lPOVModule);

            Vector3 lCenteringPOV;
            if (lPOVModule.GetPosForURL(url, out lCenteringPOV))
            {
                return lCenteringPOV;
            }
        }
        return GetCamPositionToViewObject();
    }

    public override Vector3 GetCamPositionToViewObject()
    {
        return BaseApplication.GetInstance().CameraMgr.CenteringCoordsOn(PointsList.SelectMany(r => r).ToArray());
    }
}
