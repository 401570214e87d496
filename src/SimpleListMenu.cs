/*
 * Shows a data node's children as a scrollable list of item menus and keeps the 3D map in step
 * with it. Init builds the list: SortAndPack orders the children by an optional "key_order" and
 * splits them into groups from an optional "pack_mode", then CreateAllItems adds separators and
 * one item per child, reusing idle items from a static pool keyed by template name. OnOpen slides
 * the list in; OnClose returns the items to the pool, slides the list out and destroys it. Select
 * highlights one item, scrolls to it and moves the camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

/// <remarks>
/// - pItems doit comporter les données complètes (dont le mapobject)
/// </remarks>
public class SimpleListMenu : MonoBehaviour, IMenu
{
	protected const int cMinutesPerHour = 60;
    /// <summary>
    /// Labels of the four duration groups used by the "duree" pack mode, from the shortest bucket
    /// to the longest; each label is both a group key and the text of its separator.
    /// </summary>
    string[] mDureeSeparator = new string[] { "Jusqu'à 2h", "Entre 2h et 4h", "4h et plus","Plusieurs jours"};

    public DataNode CurrentData
    {
        get;
        set;
    }
    public RectTransform RectTr
    {
        get;
        set;
    }

	public bool IsPopup {get {return false;}}

	public bool IsSelected
    {
        get;
        set;
    }


    public void Init(DataNode pDesc,Transform pParent)
    {
        DataNode lOldNode;

        // Calling Init again with the node already shown rebuilds nothing and only refreshes what
        // the map displays.
        if(pDesc == CurrentData)
        {
            // Juste dans ce cas !! Sinon faudrait reset tte la vue

            // données des séjours a cacher -> reste my_data, ete, hiver
            if (CurrentData.Url.Contains("/sejourner"))
            {
                // The url contains "/sejourner", so it has at least one '/' and the cut works. The
                // part before the last '/' is the parent url: "/ete/sejourner/hotels" gives
                // "/ete/sejourner", whose map data is hidden, while "/ete/sejourner" gives "/ete",
                // which stays shown.
                string lCurrentDataVisu = CurrentData.Url.Substring(0, CurrentData.Url.LastIndexOf('/'));
                if (lCurrentDataVisu != "/ete" && lCurrentDataVisu != "/hiver")
                {
                    DataNode lNode = DataManager.GetInstance().GetNode(lCurrentDataVisu);

                    if (lNode != null)
                    {
                        BaseApplication.GetInstance().Disp3D.HideData(lNode, true);
                    }                       
                }

                BaseApplication.GetInstance().Disp3D.ShowData(pDesc,true,false);
            }
            else
            {
                BaseApplication.GetInstance().Disp3D.ShowData(pDesc,true,false);
            }
			return;
		}
		else
		{
			lOldNode = CurrentData;
		}

        

        mCurrentItems.Clear();
        CurrentData = pDesc;

		RectTr = GetComponent<RectTransform>();
        RectTr.SetParent(pParent);
        // Both offsets at -500 on x shift the whole list sideways out of its place; OnOpen slides
        // it back to zero.
        RectTr.offsetMin = new Vector2(-500f, 0f);
        RectTr.offsetMax = new Vector2(-500f, 0f);
        RectTr.localScale = Vector3.one;


        CreateAllItems();

 
               // données des séjours a cacher -> reste my_data, ete, hiver
            if (CurrentData.Url.Contains("/sejourner"))
            {
                // Same parent-hiding rule as the early-return path, applied here after the items
                // exist.
                string lCurrentDataVisu = CurrentData.Url.Substring(0, CurrentData.Url.LastIndexOf('/'));
                if (lCurrentDataVisu != "/ete" && lCurrentDataVisu != "/hiver")
                {
                    DataNode lNode = DataManager.GetInstance().GetNode(lCurrentDataVisu);

                    if (lNode != null)
                    {
                        BaseApplication.GetInstance().Disp3D.HideData(lNode, true);
                    }   
                }

                BaseApplication.GetInstance().Disp3D.ShowData(pDesc,true,false);
            }
            else
            {
                BaseApplication.GetInstance().Disp3D.ShowData(pDesc,true,lOldNode != CurrentData);
            }
    }


    /// <summary>
    /// Maps each shown node to its item so Select can find it; CreateAllItems skips any node
    /// already present.
    /// </summary>
    protected Dictionary<DataNode, IMenu> mCurrentItemsByData = new Dictionary<DataNode, IMenu>();
    /// <summary>
    /// Items in creation order; OnClose walks this list to release them to the pool.
    /// </summary>
    protected List<IMenu> mCurrentItems = new List<IMenu>();
    // The item animations that OnOpen started, so that OnClose can stop them.
    private List<IEnumerator> mItemOpenings = new List<IEnumerator>();

    protected virtual void CreateAllItems()
    {
        mCurrentItems = new List<IMenu>();
        Dictionary<string , List<DataNode>> lDnDict = SortAndPack();
        foreach(KeyValuePair<string,List<DataNode>> lKvp in lDnDict)
        {
            // A separator is drawn only when there are several groups, the group has items, and it
            // isn't the "nopack" group of ungrouped children. With no pack mode the only group is
            // "nopack", so no separator appears.
            if(lDnDict.Keys.Count > 1 && lKvp.Value.Count != 0 && lKvp.Key != "nopack")
            {
                CreateSeparator(lKvp.Key);
            }

            foreach (DataNode lNode in lKvp.Value)
            {
                // A node already in mCurrentItemsByData keeps its first item; the repeat is logged
                // and skipped.
                if(mCurrentItemsByData.ContainsKey(lNode))
                {
                    Debug.LogWarning("SimpleList : The same data is defined twice : " + lNode.Url);
                    continue;
                }

                mCurrentItemsByData.Add(lNode,CreateItem(lNode));
            }
        }
    }

    private Dictionary<string, List<DataNode>> SortAndPack()
    {
        // lCpy starts as whatever Children returns; the OrderBy calls below build new lists and
        // don't reorder it.
        List<DataNode> lCpy = CurrentData.Children;

        //############################################################################
        // Le Sort 
        if (CurrentData.JSONNode["key_order"] != null)
        {

            string lOrderKey = CurrentData.JSONNode["key_order"];

            // Sorting tries three readings of the "key_order" field in turn: a duration in
            // minutes, then a float, then plain text. It falls through to the next reading
            // whenever ToList throws. Children lacking the field get -1 or an empty string, so
            // they sort ahead of any larger value.
            try
            {
                lCpy = lCpy.OrderBy(lnode => {
                    return lnode.ContentNode[lOrderKey] != null ? Utils.StrDurationToMinutes(lnode.ContentNode[lOrderKey]) : -1;
                }).ToList();

            }
            catch (Exception lException)
            {
                Debug.Log(lException.Message);
                try {
                    lCpy = lCpy.OrderBy(lnode => {
                        return lnode.ContentNode[lOrderKey] != null ? lnode.ContentNode[lOrderKey].AsFloat : -1;
                    }).ToList();
                }
                catch
                {
                    lCpy = lCpy.OrderBy(lnode => {
                        return lnode.ContentNode[lOrderKey] != null ? lnode.ContentNode[lOrderKey].Value : "";
                    }).ToList();
                }
            }
        }

        //############################################################################
        // Le Pack
        Dictionary<string, List<DataNode>> lReturn = new Dictionary<string, List<DataNode>>();
        // Every child starts in "nopack". A pack mode that applies clears it and refills it with
        // only the children it can't place, while a mode that stops early (no key, or no
        // type_desc) leaves all children there.
        lReturn.Add("nopack", new List<DataNode>(lCpy));

        JSONNode lPackMode = CurrentData.JSONNode["pack_mode"];
        if ( lPackMode != null && lPackMode["pack_type"] != null)
        {
            switch ( lPackMode["pack_type"].Value)
            {
                // The "enum" mode reads type_desc as label-to-value pairs and makes one group per
                // label, in type_desc order. A child goes to the first label whose value equals
                // its field text exactly, so a pair "Facile":"1" puts a child whose field is "1"
                // in group "Facile".
                case "enum":{
                    string lKey = "";
                    if (CurrentData.JSONNode["pack_mode"]["key"] != null)
                    {
                        lKey = CurrentData.JSONNode["pack_mode"]["key"].Value;
                    }

                    if (string.IsNullOrEmpty(lKey))
                    {
                        break;
                    }

                    JSONNode lEnumDecl = CurrentData.JSONNode["pack_mode"]["type_desc"];
                    if (lEnumDecl == null)
                    {
                        break;
                    }

                    Dictionary<string, string> lEnumTypeDict = new Dictionary<string, string>();
                    lReturn["nopack"].Clear();
                    for (int i = 0; i < lEnumDecl.Count; ++i)
                    {
                        lEnumTypeDict.Add(lEnumDecl[i].Key,lEnumDecl[i].Value);
                        lReturn.Add(lEnumDecl[i].Key,new List<DataNode>());
                    }

                    for (int i = 0; i < lCpy.Count; ++i)
                    {
                        if ( lCpy[i].ContentNode[lKey] != null)
                        {
                            bool lFound = false;
                            foreach ( var lKvp in lEnumTypeDict)
                            {
                                if ( lCpy[i].ContentNode[lKey].Value == lKvp.Value)
                                {
                                    lFound = true;
                                    lReturn[lKvp.Key].Add(lCpy[i]);
                                    break;
                                }
                            }

                            if ( !lFound)
                            {
                                lReturn["nopack"].Add(lCpy[i]);
                            }
                        }
                        else
                        {
                            lReturn["nopack"].Add(lCpy[i]);
                        }
                    }
                break;}
                // The "string" mode makes one group per distinct field text, named by that text
                // and created the first time the text appears; children without the field stay in
                // "nopack".
                case "string":{
                    string lKey = "";
                    if (CurrentData.JSONNode["pack_mode"]["key"] != null)
                    {
                        lKey = CurrentData.JSONNode["pack_mode"]["key"].Value;
                    }

                    if (string.IsNullOrEmpty(lKey))
                    {
                        break;
                    }


                    lReturn["nopack"].Clear();
                    for (int i = 0; i < lCpy.Count; ++i)
                    {
                        if ( lCpy[i].ContentNode[lKey] != null)
                        {
                            if ( !lReturn.ContainsKey(lCpy[i].ContentNode[lKey]))
                            {
                                lReturn.Add(lCpy[i].ContentNode[lKey].Value,new List<DataNode>());
                            }

                            lReturn[lCpy[i].ContentNode[lKey].Value].Add(lCpy[i]);
                        }
                        else
                        {
                            lReturn["nopack"].Add(lCpy[i]);
                        }
                    }
                break;}
                // The "duree" mode reads the field named by "key", or "duree" when no key is
                // given, and buckets by minutes: up to 120, up to 240, up to 1440, then above.
                // "2h30" gives 150 and lands in the second group; text that can't be parsed gives
                // 0 and lands in the first.
                case "duree":{
                    lReturn["nopack"].Clear();

                    string lKey = "duree";
                    if (CurrentData.JSONNode["pack_mode"]["key"] != null)
                    {
                        lKey = CurrentData.JSONNode["pack_mode"]["key"].Value;
                    }


                    for(int i = 0 ; i< mDureeSeparator.Length; ++i)
                    {
                        lReturn.Add(mDureeSeparator[i],new List<DataNode>());
                    }

                    for (int i = 0; i < lCpy.Count; ++i)
                    {
                        if ( lCpy[i].ContentNode[lKey] != null)
                        {
                            int lValue = ConvertDurationInMinutes(lCpy[i].ContentNode[lKey]);
                            if(lValue <=120)
                            {
                                lReturn[mDureeSeparator[0]].Add(lCpy[i]);
                            }
                            else if(lValue <=240)
                            {
                                lReturn[mDureeSeparator[1]].Add(lCpy[i]);
                            }
                            else if (lValue <= 1440)
                            {
                                lReturn[mDureeSeparator[2]].Add(lCpy[i]);
                            }
                            else
                            {
                                lReturn[mDureeSeparator[3]].Add(lCpy[i]);
                            }
                        }
                        else
                        {
                            lReturn["nopack"].Add(lCpy[i]);
                        }
                    }
                break;}
            }
        }
       
        return lReturn;
    }

    /// <summary>
    /// Parses an integer, "XhY" text or a "N jour" count; anything else gives 0. Hours are
    /// multiplied by cMinutesPerHour (60), e.g. "2h30" gives 150 and "3 jours" gives 4320.
    /// </summary>
    int ConvertDurationInMinutes(string pValue)
    {
        int lReturn = 0;

        if( !int.TryParse(pValue, out lReturn))
        {
            // heh formatage misof 
            int lCount;
            if (pValue.Contains("h"))
            {
                // Exactly one 'h' is required: "1h" splits into "1" and "" and gives 60, while
                // "1h2h" has three parts and gives 0.
                string[] lH = pValue.Split('h');
                if (lH.Length == 2)
                {
                    if (int.TryParse(lH[0], out lCount))
                    {
                        lReturn += lCount * cMinutesPerHour;
                    }
                    if (int.TryParse(lH[1], out lCount))
                    {
                        lReturn += lCount;
                    }
                }
            }
            else if (pValue.ToLower().Contains("jour"))
            {
                // Only the first run of digits counts, so "2 à 3 jours" gives 2 days, which is
                // 2880 minutes.
                if (int.TryParse(Regex.Match(pValue, @"\d+").Value,out lCount))
                {
                    lReturn += lCount * 24 * cMinutesPerHour;
                }
            }
        }


        return lReturn;
    }
    
    protected virtual IMenu CreateItem(DataNode pNode)
    {
        // An idle pooled item of the same template is reused when one exists; otherwise a new one
        // is instantiated and registered in the pool.
        IMenu lItem = GetItem(pNode.Behaviour.MenuItemTemplate);
        
		if(lItem == null)
		{
			GameObject lCopy = Resources.Load<GameObject>(pNode.Behaviour.MenuItemTemplate);
			if (lCopy == null)
			{
				Debug.LogError("No prefab for : " + pNode.Behaviour.MenuItemTemplate);
			}
			GameObject lItemObj = Instantiate(lCopy);
			lItem = lItemObj.GetComponent<IMenu>();

            // The click listener is added only when the item is first made, so a reused item keeps
            // a single listener; the listener captures the item, whose CurrentData each Init
            // updates.
            if(lItemObj.GetComponent<Button>() != null)
			    lItemObj.GetComponent<Button>().onClick.AddListener(()=>{OnItemClick(lItem);});

            MenuItemStock[pNode.Behaviour.MenuItemTemplate].Add(lItem);
		}

        lItem.Init(pNode,null);
        lItem.RectTr.SetParent(RectTr);
        lItem.RectTr.localScale = Vector3.one;

        mCurrentItems.Add(lItem);

        return lItem;
    }

    /// <summary>
    /// Static, so the pool is shared by every SimpleListMenu and its subclasses. An entry counts as
    /// idle while its CurrentData is null, which OnClose sets.
    /// </summary>
    protected static Dictionary<string, List<IMenu>> MenuItemStock = new Dictionary<string, List<IMenu>>();
    protected IMenu GetItem(string pName)
    {
        if (!MenuItemStock.ContainsKey(pName))
        {
            MenuItemStock.Add(pName, new List<IMenu>());
        }

		for(int i = 0 ; i < MenuItemStock[pName].Count ; ++i)
		{
			// Returns the first idle item, or null when every item of that template is in use or
			// none exist yet.
			if(MenuItemStock[pName][i].CurrentData == null)
				return MenuItemStock[pName][i];
		}
		return null;
    }

	/// <summary>
	/// Met en place un séparateur
	/// 
	/// METHODE EN DUR !! Bad bad
	/// </summary>
	/// <param name="pName"></param>
    private void CreateSeparator(string pName)
    {
        GameObject lObj = Instantiate(Resources.Load<GameObject>( "Separator"));

        // Parented to this transform before the group's items, so it comes before them among the
        // children.
        lObj.transform.SetParent(transform);
        lObj.transform.localScale = Vector3.one;

        lObj.GetComponentInChildren<Text>().text = pName;

    }


    private void OnItemClick(IMenu pItem)
    {
        // Clicking an item only asks the menu manager to navigate to the item's url; the list
        // itself changes nothing.
        BaseApplication.GetInstance().MenuMgr.NavigateTo(pItem.CurrentData.Url);
    }
    
    public virtual IEnumerator OnClose()
    {
        Deselect(CurrentData);
        
		// Item openings that are still running are stopped first, so they don't keep animating
		// items that go back to the pool.
		for(int i = 0 ; i <mItemOpenings.Count; ++i)
        {
            StopCoroutine(mItemOpenings[i]);
        }
		// Clearing CurrentData marks each item idle for GetItem, and unparenting keeps it alive
		// when this object is destroyed below.
		for(int i = 0 ; i <mCurrentItems.Count; ++i)
        {
            mCurrentItems[i].CurrentData = null;
            mCurrentItems[i].RectTr.SetParent(null);
        }
        
        float lStartTime = Time.time;

        float lTime = 0f;
        while (lTime < 1f)
        {
            lTime = (Time.time - lStartTime) / 0.2f;
            RectTr.offsetMin = Vector2.Lerp(Vector2.zero, new Vector2(-500f, 0f), lTime);
            RectTr.offsetMax = Vector2.Lerp(Vector2.zero, new Vector2(-500f, 0f), lTime);
            yield return null;
        }
        RectTr.offsetMin = new Vector2(-500f, 0f);
        RectTr.offsetMax = new Vector2(-500f, 0f);

        // The map data is hidden only after the slide finishes, and one frame then passes before
        // the object is destroyed.
        BaseApplication.GetInstance().Disp3D.HideData(CurrentData, true );
        
        yield return null;
        Destroy(gameObject);
    }

    public IEnumerator OnOpen()
    {
        // Item openings run in parallel with the list's slide; this coroutine doesn't wait for
        // them.
        for (int i = 0; i < mCurrentItems.Count; ++i)
        {
            mItemOpenings.Add(mCurrentItems[i].OnOpen());
            StartCoroutine(mItemOpenings[mItemOpenings.Count - 1]);
        }
        
        float lStartTime = Time.time;

        float lTime = 0f;
        while (lTime < 1f)
        {
            lTime = (Time.time - lStartTime) / 0.2f;
            RectTr.offsetMin = Vector2.Lerp(new Vector2(-500f, 0f), Vector2.zero, lTime);
            RectTr.offsetMax = Vector2.Lerp(new Vector2(-500f, 0f), Vector2.zero, lTime);
            yield return null;
        }
        RectTr.offsetMin = Vector2.zero;
        RectTr.offsetMax = Vector2.zero;
    }


    public virtual void Select(DataNode pNode)
    {
		if(mCurrentItemsByData.ContainsKey(pNode))
		{
			IMenu lTarget = mCurrentItemsByData[pNode];

			// Exactly one item receives Select and every other item receives Deselect, each called
			// with the selected node.
			for(int i=0 ; i < mCurrentItems.Count ; ++i)
			{
				if(mCurrentItems[i] == lTarget)
				{
					mCurrentItems[i].Select(pNode);
				}
				else
				{
					mCurrentItems[i].Deselect(pNode);
				}
			}

			if(lTarget != null)
			{
				// calcul du scroll pour mettre l'élément en vue
				// je n'arrive pas à savoir pourquoi mais si 
				// je n'invalide pas le rendu (pour qu'il se redessine)
				// les valeurs lues sont fausses 
				Canvas.ForceUpdateCanvases();


				// The normalized scroll is (content height + item y − viewport height + half the
				// item height) divided by the scrollable range (content height − viewport height).
				// For content 1000, viewport 400 and an item at y −300 with height 100, this gives
				// (1000 − 300 − 400 + 50) / 600 ≈ 0.58.
				float lHeight = (GetComponentInParent<ScrollRect>().transform as RectTransform).rect.size.y;
				float lY = lTarget.RectTr.anchoredPosition.y;
				float lItemHeight = lTarget.RectTr.rect.size.y;
				float lHeightOffset = RectTr.rect.size.y;
				float lScrollTotalHeight = RectTr.rect.size.y - lHeight;
				float lDesiredY = lHeightOffset + lY + -lHeight + (lItemHeight / 2f);
				GetComponentInParent<ScrollRect>().verticalNormalizedPosition = (lDesiredY / lScrollTotalHeight);


				// forcer un teleport de caméra car fait par dessus le scroll
				Canvas.ForceUpdateCanvases();

				// An item whose node has no map object throws here; the error is logged, and the
				// scroll already done stays.
				try
				{
                    BaseApplication.GetInstance().CameraMgr.GoTo(lTarget.CurrentData.MapObject.GetCamPositionToViewObject(pNode.Url), true, CamMode.Basic);
				}
				catch(System.Exception e)
				{
					Debug.LogError("Fail : " + e.Message);
				}
			}
		}        
    }

	public void Deselect(DataNode pNode)
	{
		// Each item is passed its own node, whatever pNode is, so every item in the list is
		// deselected.
		for(int i=0 ; i < mCurrentItems.Count ; ++i)
		{
			mCurrentItems[i].Deselect(mCurrentItems[i].CurrentData);
		}
	}
}
