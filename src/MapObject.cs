using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Element the map manage
/// ex: Cities, Buildings, ...
/// </summary>
public abstract class MapObject 
{
    #region json tag
    public const string cGeometryTag = "geometry";
    public const string cCoordinatesTag = "coordinates";

    public const string cPropertiesTag = "properties";
    public const string cTypeTag = "type";

    public const string cType_Feature = "Feature";
    public const string cType_Point = "Point";
    #endregion

    protected GameObject mGO;
    protected Style mStyle;

    /// <summary>
    /// Return the data refer to this MapObject
    /// </summary>
    public DataNode Data
    {
        get;
        set;
    }

    /// <summary>
    /// Return the module whoes managed this MapObject
    /// </summary>
    public AMapModule RefModule
    {
        get;
        protected set;
    }

    /// <summary>
    /// Property: Return the reference gameObject to this MapObject
    /// </summary>
    public GameObject gameObject
    {
        get
        {
            return mGO;
        }
    }

    public float LastTimeShow { get; set; } = 0f;
    public bool Show3D { get; set; }



    //create a map object from json
    /// <summary>
    /// Create a new InstanceLand referenced by a Json node that needs to reference a DataNode
    /// </summary>
    /// <param name="pNode"></param>
    /// <param name="pAssociatedData"></param>
    /// <returns></returns>
    public static MapObject CreateMapObject(JSONNode pNode, DataNode pAssociatedData, Style pStyle)
    {
        // A null node or null data gives null without touching reflection.
        if (pNode == null || pAssociatedData == null)
            return null;

        // Every call creates one new instance of each MapObject subclass found in the executing
        // assembly.
        IEnumerable<MapObject> instances = Assembly.GetExecutingAssembly().GetTypes().Where(t => typeof(MapObject).IsAssignableFrom(t) && t != typeof(MapObject)).Select(t => (Activator.CreateInstance(t) as MapObject));

        JSONNode Select = pNode;

        if (Select == null)//if the select node is null, we cannot do anything
            return null;

        foreach (MapObject item in instances)
        {
            // The first subclass that accepts the node wins, so the GetTypes order decides between
            // two subclasses that accept the same node.
            if (item != null && item.JSONNodeIsValidToCreateInstance(Select))
            {
                item.Data = pAssociatedData;
                // If loading fails, a log entry is written and no object is returned.
                try
                {
                    item.LoadObject(Select);
                }
                catch
                {
                    Debug.LogError("Fail to load map object : " + pAssociatedData.Name);
                    return null;
                }
                item.mStyle = pStyle;
                
                return item;
            }
            else if (item == null)
                Debug.LogWarning("the object isn't a 'MapObject' : " + item);
        }
        return null;
    }


    /// <summary>
    /// Function checking if the json node could be valid to create a new instanceLand
    /// </summary>
    /// <param name="pRoot"></param>
    /// <returns></returns>
    public abstract bool JSONNodeIsValidToCreateInstance(JSONNode pRoot);

    /// <summary>
    /// Load the instance from a json
    /// </summary>
    public abstract void LoadObject(JSONNode pRoot);

    /// <summary>
    /// Create the GameObject
    /// </summary>
    public abstract GameObject CreateGameObject(AMapModule module);

    public abstract Vector3 GetCamPositionToViewObject(string url);

    public abstract Vector3 GetCamPositionToViewObject();

    public abstract void SetMode(int mode);

    // The modes passed to SetMode.
    public static class eMODE { public const int NORMAL = 0, SELECTED = 1; }

    /// <summary>
    /// Show this map object
    /// </summary>
    public void Show()
    {
        // Show and Hide do nothing until a subclass sets RefModule.
        if (RefModule != null)
            RefModule.Show(Data);
    }

    /// <summary>
    /// Hilde this map object
    /// </summary>
    public void Hide()
    {
       if(RefModule != null)
            RefModule.Hide(Data);
    }
}
