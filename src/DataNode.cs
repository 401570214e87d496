using SimpleJSON;
using System.Collections.Generic;

/// <summary>
/// A data node
/// </summary>
public class DataNode
{
    // Balises
    const string cTypeKey = "type";
    const string cIgnoreMenu3DKey = "ignoremenu3D";
    const string cIgnoreRepresentation3D = "ignorerepresentation3D";
    const string cBehaviourKey = "behaviour";
    
    const string cContentKey = "content";
    const string cFunctionsKey = "functions";
    const string cNameKey = "nom";

    /// <summary>
    /// The map object attributed to this node
    /// </summary>
    private MapObject mMapObj;

    public List<DataNode> Children { get; } = new List<DataNode>();
    public List<string> IgnoreDisplay3DChildren { get; } = new List<string>();

    /// <summary>
    /// pName wins over the JSON "nom" field; the JSON name is used only when pName is null or
    /// empty.
    /// </summary>
    public DataNode(string pId, string pURL, JSONNode pNode, string pName)
    {
        Id = pId;
        Url = pURL;
        JSONNode = pNode;
        Name = pName;
        // If the json name is not here, get it
        if (string.IsNullOrEmpty(Name) && pNode != null && pNode[cNameKey] != null)
            Name = pNode[cNameKey].Value;
        
        // The Children auto-property already has an initializer, so this replaces an empty list
        // with another.
        Children = new List<DataNode>();
        
        if (JSONNode != null && JSONNode[cBehaviourKey] != null)
        {
            Behaviour = new Behavior(JSONNode[cBehaviourKey], this);
        }
        else
        {
            // Every node gets a Behavior, even without JSON, so Behaviour is never null after this
            // constructor.
            Behaviour = new Behavior(null, this);
        }
        if (pNode != null)
        {
            if (pNode[cIgnoreMenu3DKey] != null)
            {
                // Both ignore lists fill one collection of child ids skipped when children are
                // shown.
                for (int i = 0; i < pNode[cIgnoreMenu3DKey].Count; ++i)
                    IgnoreDisplay3DChildren.Add(pNode[cIgnoreMenu3DKey][i].Value);
            }

            if(pNode[cIgnoreRepresentation3D] != null)
            {
                for (int i = 0; i < pNode[cIgnoreRepresentation3D].Count; ++i)
                    IgnoreDisplay3DChildren.Add(pNode[cIgnoreRepresentation3D][i].Value);
            }
                
        }
    }
    protected DataNode() { }

    public string Id { get; private set; }
    public string Name { get; private set; }
    public string Url { get; private set; }
    public Behavior Behaviour { get; private set; }
    public JSONNode JSONNode { get; private set; }

    /// <summary>
    /// Retrieves the node with the attribute "content" (containing references to file links and the likes)
    /// </summary>
    public JSONNode ContentNode
    {
        // Falls back to the whole node when there is no "content" child; throws on runtime nodes
        // whose JSONNode is null.
        get { return JSONNode[cContentKey] != null ? JSONNode[cContentKey] : JSONNode; }
    }

    /// <summary>
    /// Retrieves the subnode with all the functions for this node
    /// </summary>
    public JSONNode FunctionNode
    {
        get { return JSONNode[cFunctionsKey] != null ? JSONNode[cFunctionsKey] : JSONNode; }
    }

    /// <summary>
    /// If the URL does NOT end in /, then it's a leaf of the tree
    /// </summary>
    /// <returns></returns>
    public bool IsALeaf()
    {
        return !Url.EndsWith("/");
    }

    /// <summary>
    /// Gets the generated map object
    /// </summary>
    public MapObject MapObject
    {
        get
        {
            return mMapObj;
        }
        set
        {
            // Keeps the link two-way by pointing the map object back at this node.
            mMapObj = value;
            if (mMapObj != null)
                mMapObj.Data = this;
        }
    }

    /// <summary>
    /// Adds a child to this node
    /// </summary>
    /// <param name="pNode"></param>
    public void AddChild(DataNode pNode)
    {
        Children.Add(pNode);
    }
}
