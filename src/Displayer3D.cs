/*
 * Shows and hides the map objects attached to data nodes, either globally through the POI, zone,
 * track and 3D-object modules or node by node. Each module is touched only if BaseApplication
 * reports it as registered. Per-node calls act on the node's MapObject and, when asked, on its
 * children recursively.
 */
using System.Collections.Generic;

public class Displayer3D
{
    public void ShowAll()
    {
        if (BaseApplication.GetModule(out POIModule lPOIModule))
        {
            lPOIModule.ShowAll(null);
        }
        if (BaseApplication.GetModule(out ZoneModule lZoneModule))
        {
            lZoneModule.ShowAll(null);
        }
        if (BaseApplication.GetModule(out TrackModule lTrackModule))
        {
            lTrackModule.ShowAll(null);
        }
        if (BaseApplication.GetModule(out Object3DModule lObject3DModule))
        {
            lObject3DModule.ShowAll(null);
        }
    }

    public void ShowData(List<DataNode> pNodes)
    {
        // The list overload shows each node alone, without its children and without hiding
        // anything first.
        for (int i = 0; i < pNodes.Count; ++i)
            ShowData(pNodes[i], false, false);
    }

    public void ShowData(DataNode pNode, bool showChildren = false, bool hideOther = false)
    {
        if (hideOther)
            HideAll();

        if (pNode.MapObject != null)
            pNode.MapObject.Show();

        if (showChildren)
        {
            // Children whose id is in the parent's ignore list are skipped together with their
            // whole subtree; the recursion passes showChildren as true but leaves hideOther false,
            // so only the top call clears the scene.
            for (int i = 0; i < pNode.Children.Count; i++)
                if(!pNode.IgnoreDisplay3DChildren.Contains(pNode.Children[i].Id))
                    ShowData(pNode.Children[i], true);
        }
    }

    public void HideAll()
    {
        if (BaseApplication.GetModule(out POIModule lPOIModule))
        {
            lPOIModule.HideAll(null);
        }
        if (BaseApplication.GetModule(out ZoneModule lZoneModule))
        {
            lZoneModule.HideAll(null);
        }
        if (BaseApplication.GetModule(out TrackModule lTrackModule))
        {
            lTrackModule.HideAll(null);
        }
        if (BaseApplication.GetModule(out Object3DModule lObject3DModule))
        {
            lObject3DModule.HideAll(null);
        }
    }

    public void HideData(List<DataNode> pNodes)
    {
        for (int i = 0; i < pNodes.Count; ++i)
            HideData(pNodes[i], false);
    }

    public void HideData(DataNode pNode, bool hideChildren = false)
    {
        if (pNode.MapObject != null)
            pNode.MapObject.Hide();

        if (hideChildren)
        {
            // Unlike ShowData, hiding does not consult IgnoreDisplay3DChildren, so every
            // descendant is hidden.
            for (int i = 0; i < pNode.Children.Count; ++i)
            {
                HideData(pNode.Children[i], true);
            }
        }
    }
}
