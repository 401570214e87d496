using System;
using UnityEngine;

// Click target of a 3D map object (on a collider of the billPOI prefab or of a track). The menu
// manager finds it under a tap: if OnSelectableClicked is set, the click is handed to it with
// mapObj and consumed; otherwise mapObj's url is a navigation candidate, clickable points first.
public class PritetroSelectable : MonoBehaviour
{
    public MapObject mapObj;
    // Cleared while a super POI hides this point.
    public bool isClickable = true;
    // Set by the owning module (SuperPOIModule.OnSuperPoiClicked); null for ordinary objects.
    public Action<MapObject> OnSelectableClicked;
}
