/*
 * Shows and hides the mesh objects of the map as a module. Setup walks the given data nodes and
 * builds a GameObject for each node whose map object is an Object3D. It parents each one under the
 * module, keeps it in a node-to-GameObject table, then hides everything. Activate and Deactivate
 * show or hide every tracked object and switch the module root on or off. Show and Hide toggle
 * single objects through SetActive, and Hide leaves nodes flagged always_display visible. Every
 * method that reads the table expects Setup to have run, because the table is created there.
 */
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Object3DModule : AMapModule
{
    /// <summary>
    /// Filled only by Setup: keys are the data nodes and values are the GameObjects returned by
    /// CreateGameObject.
    /// </summary>
    private Dictionary<DataNode, GameObject> allObject;
    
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
        // With no list given, every tracked node is hidden. A given list may hold nodes this
        // module does not track, and Hide skips those.
        IEnumerable<DataNode> nodeList = (pAllNode != null) ? (IEnumerable<DataNode>)pAllNode : allObject.Keys;

        foreach (var node in nodeList)
        {
            Hide(node);
        }

        return true;
    }

    public override bool ShowAll(List<DataNode> pAllNode = null)
    {
        IEnumerable<DataNode> nodeList = (pAllNode != null) ? (IEnumerable<DataNode>)pAllNode : allObject.Keys;

        foreach (var node in nodeList)
        {
            Show(node);
        }

        return true;
    }

    public override IEnumerator Setup(List<DataNode> pNodes)
    {
        allObject = new Dictionary<DataNode, GameObject>();
        for (int i = 0; i < pNodes.Count; i++)
        {
            var node = pNodes[i];

            // Nodes with any other kind of map object are left out, so Show and Hide ignore them
            // later.
            if (node.MapObject != null && node.MapObject is Object3D)
            {
                var go = node.MapObject.CreateGameObject(this);
                go.transform.SetParent(this.transform);
                // Add throws if the same node appears twice in pNodes.
                allObject.Add(node, go);
                // On applique la bonne texture (pas select)
                Unselect(node);
            }
        }

        // Objects start hidden, and Activate or ShowAll makes them visible.
        HideAll();

        yield break;
    }

    public override bool SetMode(int pMode)
    {
        switch(pMode)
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
        if (pNode.MapObject is Object3D)
        {
            (pNode.MapObject as Object3D).Select();
        }

        return false;
    }

    public override bool Unselect(DataNode pNode)
    {
        if (pNode.MapObject is Object3D)
        {
            (pNode.MapObject as Object3D).Unselect();
            return true;
        }

        return false;
    }

    public override bool Show(DataNode pNode)
    {
        // Si on a ce dataNode dans la liste des objet 3D
        if(allObject.ContainsKey(pNode))
        {        
            allObject[pNode].SetActive(true);
        }

        return true;
    }

    public override bool Hide(DataNode pNode)
    {
        // Si on a ce dataNode dans la liste des objet 3D
        if (allObject.ContainsKey(pNode))
        {
            // Si always_display n'est pas true
            if(!(pNode.FunctionNode["always_display"] != null && pNode.FunctionNode["always_display"].AsBool))
            {
                allObject[pNode].SetActive(false);
            }
        }

        return true;
    }
}
