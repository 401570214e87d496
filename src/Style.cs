/*
 * Keeps a static registry of named style property sets read from JSON, and answers typed property
 * lookups with fallback to other styles. LoadAllDefaultStyles fills the registry from the
 * streaming-assets styles file and then the default styles file. CreateStyle and GetStyle load it
 * lazily on first use. CreateStyle either returns a registered style for a bare reference, or
 * wraps an inline node and registers it under the data node's id. Each getter reads its own node
 * first, then the style named by its chainRef key, then its base style, and logs an error with a
 * neutral result when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using SimpleJSON;
using System.IO;

public class Style
{
    /// <summary>
    /// Shared by every instance and static method. One Style object can sit under several keys when
    /// its node lists several refs, and for duplicate keys the first registration is kept.
    /// </summary>
    private static Dictionary<string, Style> mAllStyleByRef;
    private const string cRefTag = "ref";
    private const string cFilePath = "config/styles.json";
    private const string cDefaultPath = "styles/StyleDefault.json";
    private const string cDefaultName = "default";
    private const string cChainName = "chainRef";

    /// <summary>
    /// The JSON object this style reads properties from; for styles built by CreateStyle it is the
    /// same node object the caller passed in.
    /// </summary>
    private JSONNode mInfos;
    /// <summary>
    /// Style consulted last by the getters, called with pFirst false so it only checks its own
    /// keys. File-loaded styles keep the default name, while CreateStyle replaces it with the
    /// node's ref value when one is present.
    /// </summary>
    private string mBaseStyleRef = cDefaultName;

    /// <summary>
    /// Rebuilds the registry from the files on every call, so styles registered earlier through
    /// CreateStyle are no longer in it afterwards.
    /// </summary>
    public static List<Style> GetAllStyles()
    {
        LoadAllDefaultStyles();

        return mAllStyleByRef.Values.ToList();
    }

    /// <summary>
    /// Private so that instances come only from CreateStyle and LoadStyle, which set mInfos before
    /// handing the style out.
    /// </summary>
    private Style()
    {        
    }

    public bool InfoExist( string pJSon )
    {
        return mInfos[pJSon] != null;
    }

    /// <summary>
    /// Collects the child values by position in node order; the keys are dropped, and GetAllRefs
    /// returns those.
    /// </summary>
    public List<string> GetAllValues()
    {
        List<string> lRes = new List<string>();

        for (int i = 0; i < mInfos.Count; i++)
        {
            lRes.Add(mInfos[i].Value);
        }

        return lRes;
    }
    /// <summary>
    /// Lists every key of the node, including the ref and chainRef keys themselves.
    /// </summary>
    public List<string> GetAllRefs()
    {
        List<string> lRes = new List<string>();

        foreach(var lKey in mInfos.Keys)
        {
            lRes.Add(lKey);
        }
        return lRes;
    }

    /// <summary>
    /// Lookup order is own key, then the chainRef style with pFirst still true so chains can
    /// continue, then the base style with pFirst false so it stops after its own keys. Example: A
    /// has chainRef B and neither defines bg, so A asks B, and B asks its base default with pFirst
    /// false; default returns its bg or logs and yields white. chainRef links must not loop back,
    /// since each hop recurses again.
    /// </summary>
    public Color GetColor(string pJSonTag, bool pFirst = true)
    {
        if (mInfos[pJSonTag] != null)
        {
            return Utils.Str2Color(mInfos[pJSonTag].Value);
        }

        if (mAllStyleByRef.ContainsKey(mInfos[cChainName].Value) & pFirst)
        {
            return mAllStyleByRef[mInfos[cChainName].Value].GetColor(pJSonTag);
        }

        if (mAllStyleByRef.ContainsKey(mBaseStyleRef) & pFirst)
        {
            return mAllStyleByRef[mBaseStyleRef].GetColor(pJSonTag, false);
        }

        // The message names the base reference, not the style being queried.
        Debug.LogError(mBaseStyleRef + ":" + pJSonTag + " isn't define in styles.json !");
        return Color.white;
    }

    /// <summary>
    /// Same fallback order as GetColor; the found string is a media name resolved through
    /// MediaManager, and null is returned when nothing matches.
    /// </summary>
    public Mesh GetMesh( string pJSonTag, bool pFirst = true)
    {
        if (mInfos[pJSonTag] != null)
        {            
            return MediaManager.GetInstance().GetMesh(mInfos[pJSonTag].Value);
        }

        if (mAllStyleByRef.ContainsKey(mInfos[cChainName].Value) & pFirst)
        {
            return mAllStyleByRef[mInfos[cChainName].Value].GetMesh(pJSonTag);
        }

        if (mAllStyleByRef.ContainsKey(mBaseStyleRef) & pFirst)
        {
            return mAllStyleByRef[mBaseStyleRef].GetMesh(pJSonTag, false);
        }

        Debug.LogError(mBaseStyleRef + ":" + pJSonTag + " isn't define in styles.json !");
        return null;
    }

    public Sprite GetSprite( string pJSonTag, bool pFirst = true)
    {
        if (mInfos[pJSonTag] != null)
        {
            return MediaManager.GetInstance().GetSprite(mInfos[pJSonTag].Value);
        }

        if (mAllStyleByRef.ContainsKey(mInfos[cChainName].Value) & pFirst)
        {
            return mAllStyleByRef[mInfos[cChainName].Value].GetSprite(pJSonTag);
        }

        if (mAllStyleByRef.ContainsKey(mBaseStyleRef) & pFirst)
        {
            return mAllStyleByRef[mBaseStyleRef].GetSprite(pJSonTag, false);
        }

        Debug.LogError(mBaseStyleRef + ":" + pJSonTag + " isn't define in styles.json !");
        return null;
    }

    /// <summary>
    /// Same fallback order as GetColor; the value goes through SimpleJSON's AsInt, and 0 comes back
    /// when no style along the chain defines the tag.
    /// </summary>
    public int GetInteger( string pJSonTag, bool pFirst = true)
    {
        if (mInfos[pJSonTag] != null)
        {
            return mInfos[pJSonTag].AsInt;
        }

        if (mAllStyleByRef.ContainsKey(mInfos[cChainName].Value) & pFirst)
        {
            return mAllStyleByRef[mInfos[cChainName].Value].GetInteger(pJSonTag);
        }

        if (mAllStyleByRef.ContainsKey(mBaseStyleRef) & pFirst)
        {
            return mAllStyleByRef[mBaseStyleRef].GetInteger(pJSonTag, false);
        }

        Debug.LogError(mBaseStyleRef + ":" + pJSonTag + " isn't define in styles.json !");
        return 0;
    }

    /// <summary>
    /// Same fallback order as GetColor, returning 0f when nothing matches.
    /// </summary>
    public float GetFloat(string pJSonTag, bool pFirst = true)
    {
        if (mInfos[pJSonTag] != null)
        {
            return mInfos[pJSonTag].AsFloat;
        }

        if (mAllStyleByRef.ContainsKey(mInfos[cChainName].Value) & pFirst)
        {
            return mAllStyleByRef[mInfos[cChainName].Value].GetFloat(pJSonTag);
        }

        if (mAllStyleByRef.ContainsKey(mBaseStyleRef) & pFirst)
        {
            return mAllStyleByRef[mBaseStyleRef].GetFloat(pJSonTag, false);
        }

        Debug.LogError(mBaseStyleRef + ":" + pJSonTag + " isn't define in styles.json !");
        return 0f;
    }

    /// <summary>
    /// Same fallback order as GetColor; the node itself, not its Value string, is passed to
    /// Utils.Str2Vec3, and Vector3.zero is the not-found result.
    /// </summary>
    public Vector3 GetVec3(string pJSonTag, bool pFirst = true)
    {
        if (mInfos[pJSonTag] != null)
        {
            return Utils.Str2Vec3(mInfos[pJSonTag]);
        }

        if (mAllStyleByRef.ContainsKey(mInfos[cChainName].Value) & pFirst)
        {
            return mAllStyleByRef[mInfos[cChainName].Value].GetVec3(pJSonTag);
        }

        if (mAllStyleByRef.ContainsKey(mBaseStyleRef) & pFirst)
        {
            return mAllStyleByRef[mBaseStyleRef].GetVec3(pJSonTag, false);
        }

        Debug.LogError(mBaseStyleRef + ":" + pJSonTag + " isn't define in styles.json !");
        return Vector3.zero;
    }    

    /// <summary>
    /// Same fallback order as GetColor, resolving the name through MediaManager.GetTexture; null
    /// when nothing matches.
    /// </summary>
    public Texture2D GetTexture2D(string pJSonTag, bool pFirst = true)
    {
        if (mInfos[pJSonTag] != null)
        {
            return MediaManager.GetInstance().GetTexture(mInfos[pJSonTag].Value);
        }

        if (mAllStyleByRef.ContainsKey(mInfos[cChainName].Value) & pFirst)
        {
            return mAllStyleByRef[mInfos[cChainName].Value].GetTexture2D(pJSonTag);
        }

        if (mAllStyleByRef.ContainsKey(mBaseStyleRef) & pFirst)
        {
            return mAllStyleByRef[mBaseStyleRef].GetTexture2D(pJSonTag, false);
        }

        Debug.LogError(mBaseStyleRef + ":" + pJSonTag + " isn't define in styles.json !");
        return null;
    }

    /// <summary>
    /// Unlike the other getters there is no chain or base fallback and no error log: a missing tag
    /// yields an empty string.
    /// </summary>
    public string GetString(string pJSonTag)
    {
        if (mInfos[pJSonTag] != null)
        {
            return mInfos[pJSonTag].Value;
        }

        return "";
    }

    /// <summary>
    /// A bare reference returns the registered shared style without creating anything. An inline
    /// node becomes a new Style registered under the data node's id joined to typeStyle. Example:
    /// Id 42 and typeStyle label give key 42_label; a second call for that key logs and returns a
    /// fresh Style that is not stored.
    /// </summary>
    public static Style CreateStyle(JSONNode pStyleNode, DataNode pNode, string typeStyle = "")
    {
        if (mAllStyleByRef == null)
        {
            LoadAllDefaultStyles();
        }

        Style lStyle = new Style();

        // A bare reference is either an object whose only key is ref, or a node with no children
        // such as a plain string, whose Value is then the name.
        if(( pStyleNode.Count == 1 && pStyleNode[cRefTag]!=null)  || pStyleNode.Count ==0) // juste la ref
        {            
            string lRef = pStyleNode[cRefTag];
            if(pStyleNode.Count == 0)
            {
                lRef = pStyleNode.Value;
            }            

            // Tries the ref name, then the node's Value, then default. The default style must have
            // been loaded, otherwise the dictionary indexer throws KeyNotFoundException.
            if (mAllStyleByRef.ContainsKey(lRef))
            {
                return mAllStyleByRef[lRef];
            }
            else
            {
                if (mAllStyleByRef.ContainsKey(pStyleNode.Value))
                {
                    return mAllStyleByRef[pStyleNode.Value];
                } else
                {
                    return mAllStyleByRef[cDefaultName]; // par default celui qui est creer
                }
            }
        } else
        {
            // An inline node whose Value matches a registered key also reuses that style instead
            // of registering a new one.
            if (mAllStyleByRef.ContainsKey(pStyleNode.Value))
            {
                return mAllStyleByRef[pStyleNode.Value];
            }
        }
        // Inline properties still win over the ref style, because the getters reach mBaseStyleRef
        // only after their own keys and chainRef.
        if (pStyleNode[cRefTag] != null)
        {
            lStyle.mBaseStyleRef = pStyleNode[cRefTag];
        }
        lStyle.mInfos = pStyleNode;
         
        string lRefAdd = pNode.Id + "_" + typeStyle;

        if (!mAllStyleByRef.ContainsKey(lRefAdd))
        {
            mAllStyleByRef.Add(lRefAdd, lStyle);
        } else
        {
            Debug.Log(lRefAdd + " has already a style ! ");
        }

        return lStyle;
    }

    public static Style GetStyle(string pId)
    {
        if (mAllStyleByRef == null)
        {
            LoadAllDefaultStyles();
        }

        if (mAllStyleByRef.ContainsKey(pId))
        {
            return mAllStyleByRef[pId];
        }

        return mAllStyleByRef[cDefaultName]; // par default celui qui est creer
    }

    /// <summary>
    /// Creates a new registry, replacing any existing one, then loads styles.json before
    /// StyleDefault.json. Since LoadStyle never overwrites a key, entries from the first file take
    /// precedence and duplicates from the second only warn. A missing or unparsable file is caught
    /// and logged, leaving whatever the other file provided.
    /// </summary>
    private static void LoadAllDefaultStyles()
    {
        mAllStyleByRef = new Dictionary<string, Style>();

        JSONNode lDefaultStyles;
        try
        {
            string lFilePath = Path.Combine(Application.streamingAssetsPath, cFilePath);
            lDefaultStyles = JSON.Parse(File.ReadAllText(lFilePath));

            for (int i = 0; i < lDefaultStyles.Count; i++)
            {
                LoadStyle(lDefaultStyles[i]);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("The style.json file is empty: " + e);
        }



        try
        {
            string lFilePath = Path.Combine(Application.streamingAssetsPath, cDefaultPath);
            lDefaultStyles = JSON.Parse(File.ReadAllText(lFilePath));

            for( int i = 0; i < lDefaultStyles.Count; i++)
            {
                LoadStyle(lDefaultStyles[i],true);
            }
        } catch(Exception e)
        {
            Debug.LogWarning("Unable to read defaultStyle.json " + e);
        }
    }

    /// <summary>
    /// Wraps one top-level node and registers it under its ref. When ref holds more than one entry,
    /// the same Style object is stored under each name, so those names share one property set.
    /// </summary>
    private static void LoadStyle( JSONNode pNode, bool defaultStyleFile = false)
    {        
        Style lStyle = new Style();
        lStyle.mInfos = pNode;
                
        if( pNode[cRefTag].Count > 1)
        {
            for (int lIdx = 0; lIdx < pNode[cRefTag].Count; lIdx++)
            {
                if (!mAllStyleByRef.ContainsKey(pNode[cRefTag][lIdx]))
                {
                    mAllStyleByRef.Add(pNode[cRefTag][lIdx], lStyle);
                } else if (defaultStyleFile)
                {
                    Debug.LogWarning(pNode[cRefTag] + " has been redefined");
                } else
                {
                    Debug.LogError("Style define twice or more : " + pNode[cRefTag][lIdx]);
                }
            }
        } else 
        {
            if (!mAllStyleByRef.ContainsKey(pNode[cRefTag]))
            {
                mAllStyleByRef.Add(pNode[cRefTag], lStyle);
            } else if (defaultStyleFile)
            {
                Debug.LogWarning(pNode[cRefTag] + " has been redefined");
            } else
            {
                Debug.LogError("Style define twice or more : " + pNode[cRefTag] + " / " + pNode.Value);
            }
        }
    }
    
    /// <summary>
    /// Returns the node's Value, or an empty string for a null node.
    /// </summary>
    private static string GetValue(JSONNode pNode)
    {
        string lRes = "";
        if(pNode != null)
        {
            lRes = pNode.Value;
        }

        return lRes;
    }
}
