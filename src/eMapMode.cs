// Display modes of a map module, passed to AMapModule.SetMode as ints by Preview() and View().
public enum eMapMode
{
    // Not 0 and 1: POIModule and Object3DModule.SetMode turn 0 and 1 into Preview() and View(), which would call them again forever.
    Preview = 2,
    View = 3
}
