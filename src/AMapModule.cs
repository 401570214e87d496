using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for map modules that show, hide, select and preview data nodes; subclasses supply the
/// per-node behaviour.
/// </summary>
public abstract class AMapModule : MonoBehaviour, IModule
{
    #region Module behavior

    public abstract IEnumerator Setup(List<DataNode> pNode);

    // Set the display mode of the map
    public abstract bool SetMode(int pMode);


    #endregion

    #region Select management 

    // Select a node from the map
    public abstract bool Select(DataNode pNode);

    // Unselect a node from the map
    public abstract bool Unselect(DataNode pNode);

    #endregion

    #region Show management

    // Show a node
    public abstract bool Show(DataNode pNode);

    // Show all nodes 
    public abstract bool ShowAll(List<DataNode> pAllNode = null);

    // Hide a node
    public abstract bool Hide(DataNode pNode);

    // Hide all nodes 
    public abstract bool HideAll(List<DataNode> pAllNode = null);
    #endregion

    #region IModule implementation

    public virtual void UpdateModule()
    {
        // Depending on the implementation if needed
    }

    public virtual void Activate()
    {
        gameObject.SetActive(true);
    }

    public virtual void Deactivate()
    {
        // HideAll runs before the object is deactivated, so the module stops showing nodes while
        // it is still active.
        HideAll();
        gameObject.SetActive(false);
    }

    public virtual void UpdateLanguage()
    {
        // Depending on the implementation if needed
    }

    #endregion

    public virtual bool Preview()
    {
        // Preview and View only translate to SetMode, so a subclass must handle both enum values
        // cast to int.
        return SetMode((int)eMapMode.Preview);
    }

    public virtual bool View()
    {
        return SetMode((int)eMapMode.View);
    }
    // Select every node of the list
    public virtual bool SelectAll(List<DataNode> pAllNode = null)
    {
        // A null list selects nothing and still returns true; the per-node results are ignored.
        if (pAllNode != null)
        {
            for (int index = 0; index < pAllNode.Count; index++)
            {
                Select(pAllNode[index]);
            }

        }
        return true;
    }

    // Unselect every node of the list
    public virtual bool UnselectAll(List<DataNode> pAllNode = null)
    {
        // Same rule as SelectAll: null is a no-op and the result is always true.
        if (pAllNode != null)
        {
            for (int index = 0; index < pAllNode.Count; index++)
            {
                Unselect(pAllNode[index]);
            }

        }
        return true;
    }
}
