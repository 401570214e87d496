/*
 * Builds and animates a detail sheet for one route node. Init reads the node's ContentNode and
 * FunctionNode JSON to fill the title, first-line badges, stats, description, info rows and label
 * icons. It also registers the node with the simulation and download modules when they are
 * enabled, shows the node and its children in the 3D display, and creates one item per child under
 * POIContent. OnOpen and OnClose slide the panel between a -500 offset and zero over 0.2 seconds.
 * They use RectTr, which Init sets, so Init must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class FicheCircuit : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }

    public RectTransform RectTr { get; set; }

    public bool IsPopup { get { return false; } }

    public bool IsSelected { get; set; }

    /// <summary>
    /// Key of the media array in ContentNode. Each entry is passed to MediaManager as a photo or
    /// video reference.
    /// </summary>
    const string cImagesTag = "images";

    /// <summary>
    /// Container found at POIContent in Init. Child items are initialised with it and parented
    /// under it.
    /// </summary>
    RectTransform menuPart;

    #region Liste des item
    /// <summary>
    /// mMenusByData maps each child node to the item CreateItem returned, which is null when the
    /// template is missing. mItems holds only items actually created, in child order. Both are
    /// rebuilt by Init for each new node, and Add throws if the same child node appears twice.
    /// </summary>
    Dictionary<DataNode, IMenu> mMenusByData;
    List<IMenu> mItems;
    #endregion


    public void Init(DataNode pData, Transform pParent)
    {
        // Calling Init again with the node already shown only redraws that node and its children
        // in the 3D display, then returns and keeps the built UI.
        if (pData == CurrentData)
        {
            BaseApplication.GetInstance().Disp3D.ShowData(CurrentData, false, true);
            BaseApplication.GetInstance().Disp3D.ShowData(CurrentData.Children);
            return;
        }
        CurrentData = pData;
        menuPart = transform.Find("POIContent").GetComponent<RectTransform>();
        RectTr = GetComponent<RectTransform>();

        /*
        Initialisation du titre 
        */
        RectTr.SetParent(pParent);
        // The panel starts 500 units to the left, the same offset OnOpen animates from.
        RectTr.offsetMin = new Vector2(-500, 0);
        RectTr.offsetMax = new Vector2(-500, 0);
        RectTr.localScale = Vector3.one;

        // Unity runs a coroutine synchronously up to its first yield. The single-image case
        // therefore finishes before Init continues, while the multi-item case loads one entry per
        // frame.
        StartCoroutine(SetPhotoAndVideo());

        BaseApplication.GetInstance().Disp3D.ShowData(CurrentData, false, true);

        /*
        Initialisation des infos de ligne1
        */
        DataNode lData = pData;

        // Simulation is on unless explicitly turned off: a missing simulation key or true calls
        // SetTrack, and false skips it.
        if (lData.FunctionNode["simulation"] == null || lData.FunctionNode["simulation"].AsBool)
        {
            SimulationModule lSimuMod;
            if (BaseApplication.GetModule<SimulationModule>(out lSimuMod))
                lSimuMod.SetTrack(lData);
        }

        DownloadModule lMailMod;
        // Unlike simulation, the download module is set only when mail reads as true.
        if (lData.FunctionNode["mail"].AsBool && BaseApplication.GetModule<DownloadModule>(out lMailMod))
            lMailMod.SetData(pData);

        transform.Find("TitleLine/Title").GetComponent<Text>().text = lData.Name;

        RectTransform lFirstLine = transform.Find("FirstLine").GetComponent<RectTransform>();

        BalisageBloc lBalisageBloc = lFirstLine.GetComponentInChildren<BalisageBloc>();
        JSONNode balisageData = CurrentData.ContentNode["balisage"];
        // The markings block is shown only for a non-empty balisage object; otherwise it is
        // hidden.
        if (balisageData != null && balisageData.Count != 0)
        {
            string lTitle = balisageData["title"];
            Sprite lIcon = MediaManager.GetInstance().GetSprite(balisageData["icon"]);
            Sprite lSprite = CurrentData.Behaviour.MainStyle.GetSprite("type_balisage", true);
            string lStyleColor = balisageData["color"];
            Color lBalisageColor = Color.white;
            // A value containing "(" is read as a literal RGBA string. Any other value names a
            // style, which may also replace the sprite. An unknown style name, or no color at all,
            // keeps white and the main style's sprite.
            if(lStyleColor != null && lStyleColor.Contains("(")) //RGBA Color
            {
                lBalisageColor = Utils.Str2Color(lStyleColor);
            }
            else if (lStyleColor != null) //Style color
            {
                Style lColorStyle = Style.GetStyle(lStyleColor);
                if (lColorStyle != null)
                {
                    if (lColorStyle.InfoExist("color_balisage"))
                        lBalisageColor = lColorStyle.GetColor("color_balisage", true);
                    else
                        lBalisageColor = lColorStyle.GetColor("color", true);
                    lSprite = lColorStyle.GetSprite("type_balisage", true);
                }
            }

            // txt_icon is passed in the distance-to-first-waypoint slot of SetInfos.
            string lDistanceToFirstWayPoint = balisageData["txt_icon"].Value;
            lBalisageBloc.SetInfos(lTitle, lSprite, lIcon, lBalisageColor, lDistanceToFirstWayPoint);
        }
        else
        {
            lBalisageBloc.gameObject.SetActive(false);
        }

        DifficultyBloc lDifficultyBloc = lFirstLine.GetComponentInChildren<DifficultyBloc>();
        JSONNode difficultyData = CurrentData.ContentNode["difficulty"];
        // Difficulty icons come from the node's main style. The scale defaults to 4 steps, so
        // value 3 with no max_value shows 3 of 4.
        if (difficultyData != null)
        {
            Sprite lSprite = CurrentData.Behaviour.MainStyle.GetSprite("notation_icon", true);
            Sprite lSpriteMask = CurrentData.Behaviour.MainStyle.GetSprite("notation_icon_off", true);

            string lText = difficultyData["text"];
            int lValue = difficultyData["value"].AsInt;
            int lMaxValue = 4;
            if (difficultyData["max_value"] != null)
                lMaxValue = difficultyData["max_value"].AsInt;

            lDifficultyBloc.SetInfos(lText, lSprite, lSpriteMask, lValue, lMaxValue);
        }
        else
        {
            lDifficultyBloc.gameObject.SetActive(false);
        }

        ImageAndTextBloc lDefaultTypo = lFirstLine.Find("TypeTrajet_ImageAndTextEntry").GetComponent<ImageAndTextBloc>();

        // typeTrajet supplies the icons for both the route-type entry and the bike-type entry.
        Style defaultTypo = Style.GetStyle("typeTrajet");
        if (CurrentData.ContentNode["type_trajet"] != null)
        {
            Sprite lSprite = null;
            string lText = LanguageManager.GetValue("TypeTrajet_Boucle");
            // Matching is exact. "boucle" and any other value, including an empty one, show the
            // loop text and icon.
            switch (CurrentData.ContentNode["type_trajet"].Value)
            {
                case "aller_simple":
                    lText = LanguageManager.GetValue("TypeTrajet_Simple");
                    lSprite = defaultTypo.GetSprite("aller_simple", true);
                    break;
                case "aller_retour":
                    lText = LanguageManager.GetValue("TypeTrajet_AR");
                    lSprite = defaultTypo.GetSprite("aller_retour", true);
                    break;
                case "boucle":
                default:
                    lText = LanguageManager.GetValue("TypeTrajet_Boucle");
                    lSprite = defaultTypo.GetSprite("boucle", true);
                    break;
            }
            lDefaultTypo.SetInfos(lSprite, lText);
        }
        else
        {
            lDefaultTypo.gameObject.SetActive(false);
        }

        ImageAndTextBloc lTypeCyclo = lFirstLine.Find("TypeCyclo_ImageAndTextEntry").GetComponent<ImageAndTextBloc>();
        if (CurrentData.ContentNode["type_velo"] != null)
        {
            Sprite lSprite = null;
            string lText = LanguageManager.GetValue("TypeVelo_Cyclo");
            string lType = CurrentData.ContentNode["type_velo"].Value;
            // Only the exact string "VTT" selects the mountain-bike entry; "vtt" or anything else
            // falls to cyclo.
            switch (lType)
            {
                case "VTT":
                    lText = LanguageManager.GetValue("TypeVelo_VTT");
                    lSprite = defaultTypo.GetSprite("type_velo_vtt", true);
                    break;
                case "cyclo":
                default:
                    lText = LanguageManager.GetValue("TypeVelo_Cyclo");
                    lSprite = defaultTypo.GetSprite("type_velo_cyclo", true);
                    break;
            }
            lTypeCyclo.SetInfos(lSprite, lText);
        }
        else
        {
            lTypeCyclo.gameObject.SetActive(false);
        }

        // A type_info style that exists takes over the bike-type entry, replacing its icon, text
        // and tint. It turns the entry back on even when type_velo was absent and the entry was
        // hidden above. Its text comes from the info-fr key.
        if (CurrentData.ContentNode["type_info"] != null)
        {
            Style lStyle = Style.GetStyle(CurrentData.ContentNode["type_info"].Value);
            if(lStyle != null)
            {
                Sprite lSprite = lStyle.GetSprite("icon", true);
                string lText = lStyle.GetString("info-fr");
                Color lColor = Color.white;
                if (lStyle.InfoExist("icon-color"))
                    lColor = lStyle.GetColor("icon-color", true);
                lTypeCyclo.SetInfos(lSprite, lText, lColor);
                lTypeCyclo.gameObject.SetActive(true);
            }
        }


        // Counts the first line's active children after all the hide and show calls above, so it
        // must stay after them. Exactly 3 gives three columns and any other count gives two; for
        // example, 4 active entries lay out as two rows of two.
        CustomGridLayout lGrid = lFirstLine.GetComponent<CustomGridLayout>();
        int count = 0;
        for(int i = 0; i < lFirstLine.childCount; i++)
        {
            if (lFirstLine.GetChild(i).gameObject.activeSelf)
                count++;
        }
        if(count == 3)
            lGrid.constraintCount = 3;
        else
            lGrid.constraintCount = 2;

        /*
        Initialisation des infos de ligne2
        */

        InfosRandoBloc lInfosBloc = GetComponentInChildren<InfosRandoBloc>();
        // The decimal point becomes a comma, so "12.5" shows as "12,5". Exactly "0" is blanked,
        // but "0.0" becomes "0,0" and stays.
        string lDistance = lData.ContentNode["distance"].Value.Replace('.', ',');
        if (lDistance.Equals("0"))
        {
            lDistance = "";
        }
        string lDistanceUnit = "km";
        string lDureeString = lData.ContentNode["duree_chaine"].Value;
        string lDenivele = lData.ContentNode["denivele"].Value + "m";
        // With no denivele value but a Track map object, the gain is the rounded altitude range:
        // max 812.4 and min 305.1 give 507.3, shown as "507m". With neither, the text is just "m".
        if (string.IsNullOrEmpty(lData.ContentNode["denivele"].Value) && pData.MapObject != null && pData.MapObject is Track)
        {
            lDenivele = ((Mathf.RoundToInt(((pData.MapObject as Track).maxAltitude - (pData.MapObject as Track).minAltitude))).ToString()) + "m";
        }
        lInfosBloc.SetInfos(lDistance, lDistanceUnit, lDureeString, lDenivele);

        // bloc_color is applied only when the main style defines it.
        if(lData.Behaviour.MainStyle.InfoExist("bloc_color"))
        {
            lInfosBloc.SetColor(lData.Behaviour.MainStyle.GetColor("bloc_color", true));
        }

        string lDescription = lData.ContentNode["description"].Value;
        DescriptionBloc lTextBloc = GetComponentInChildren<DescriptionBloc>();
        lTextBloc.SetDescription(lDescription);
        lTextBloc.gameObject.SetActive(!string.IsNullOrEmpty(lDescription));

        //Bloc2

        TitleAndTextBloc lDepartureInfo = transform.Find("Infos/TitleAndTextBloc_Departure").GetComponent<TitleAndTextBloc>();
        // The departure and terrain rows are hidden when their key is absent. A key that is
        // present but empty still shows the title with empty text.
        if(CurrentData.ContentNode["adresse"] != null)
        {

            lDepartureInfo.SetInfos(LanguageManager.GetValue("FicheRando_StartPoint"), CurrentData.ContentNode["adresse"].Value);
        }
        else
        {
            lDepartureInfo.gameObject.SetActive(false);
        }

        TitleAndTextBloc lDominentInfo = transform.Find("Infos/TitleAndTextBloc_TypeDominant").GetComponent<TitleAndTextBloc>();
        if(CurrentData.ContentNode["terrain_dominant"] != null)
        {
            
            lDominentInfo.SetInfos(LanguageManager.GetValue("FicheCircuit_Terrain"), CurrentData.ContentNode["terrain_dominant"].Value);
        }
        else
        {
            lDominentInfo.gameObject.SetActive(false);
        }

        //Bloc3

        ImageAndTextGridBloc lTagList = GetComponentInChildren<ImageAndTextGridBloc>();
        Dictionary<string, Sprite> lInfoList = new Dictionary<string, Sprite>();
        JSONNode tagsList = CurrentData.ContentNode["labels"];
        // Each labels entry names a style. It counts only when that style exists with both icon
        // and text, and text-<language> is preferred over text.
        for (int i = 0; i < tagsList.Count; i++)
        {
            Style lTypeStyle = Style.GetStyle(tagsList[i]);
            if (lTypeStyle != null && lTypeStyle.InfoExist("icon") && lTypeStyle.InfoExist("text"))
            {
                string lText = lTypeStyle.GetString("text");
                string lTextKey = ("text-" + LanguageManager.CurrentLanguage);
                if (lTypeStyle.InfoExist(lTextKey))
                {
                    lText = lTypeStyle.GetString(lTextKey);
                }
                // Labels are keyed by display text, so two labels resolving to the same text are
                // shown once.
                lInfoList[lText] = lTypeStyle.GetSprite("icon", true);
            }
        }
        lTagList.SetInfos(lInfoList);
        // Children are shown on the 3D display before their items are built. A child whose map
        // object has a module is also shown through that module.
        BaseApplication.GetInstance().Disp3D.ShowData(CurrentData.Children);

        mItems = new List<IMenu>();
        mMenusByData = new Dictionary<DataNode, IMenu>();
        for (int i = 0; i < CurrentData.Children.Count; i++)
        {
            DataNode lNode = CurrentData.Children[i];
            mMenusByData.Add(lNode, CreateItem(lNode));

            if (lNode.MapObject != null && lNode.MapObject.RefModule != null)
            {
                lNode.MapObject.RefModule.Show(lNode);
            }
        }
    }


    /**
     * Crée un item pour un objet enfant
     **/
    protected IMenu CreateItem(DataNode pNode)
    {
        // If the template is missing, the error is logged and no item is made.
        GameObject lItemTemplate = Resources.Load<GameObject>(pNode.Behaviour.MenuItemTemplate);
        if (lItemTemplate == null)
        {
            Debug.LogError("No prefab for : " + pNode.Behaviour.MenuItemTemplate);
            return null;
        }
        // The prefab must carry an IMenu component, because Init is called on it without a check.
        GameObject lGO = Instantiate(lItemTemplate);
        IMenu lItem = lGO.GetComponent<IMenu>();
        // The click handler captures this item and navigates the menu manager to its node. Items
        // without a Button get no handler.
        if (lGO.GetComponent<Button>() != null)
            lGO.GetComponent<Button>().onClick.AddListener(() => { OnItemClick(lItem); });
        // Init receives menuPart and runs first. The item is then parented there, reset to unit
        // scale and fixed at 60 units tall along its anchors.
        lItem.Init(pNode, menuPart);

        lGO.transform.SetParent(menuPart);
        lGO.transform.localScale = Vector3.one;
        lItem.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
        mItems.Add(lItem);
        return lItem;
    }

    /**
     *  click sur un item : on affiche les filles
     **/
    private void OnItemClick(IMenu pItem)
    {
        BaseApplication.GetInstance().MenuMgr.NavigateTo(pItem.CurrentData);
    }

    /// <summary>
    /// Chooses the layout by entry count: exactly one entry shows a single RawImage, more than one
    /// fills the ImageViewer, and zero entries or a missing key hide both.
    /// </summary>
    IEnumerator SetPhotoAndVideo()
    {
        ImageViewer lViewer = GetComponentInChildren<ImageViewer>();

        RawImage lPhoto = transform.Find("Photo").GetComponent<RawImage>();


        if (CurrentData.ContentNode[cImagesTag] != null)
        {
            if (CurrentData.ContentNode[cImagesTag].Count == 1)
            {
                lViewer.gameObject.SetActive(false);
                if (CurrentData.ContentNode[cImagesTag] != null)
                {
                    lPhoto.texture = MediaManager.GetInstance().GetTexture(CurrentData.ContentNode[cImagesTag][0]);
                    // If MediaManager returns no texture for the entry, the photo stays hidden.
                    if (lPhoto.texture != null)
                    {
                        lPhoto.gameObject.SetActive(true);
                        LayoutElement layout = lPhoto.gameObject.AddComponent<LayoutElement>();
                        // Width is fixed at 500 and height keeps the aspect ratio using integer
                        // arithmetic: a 1000 by 667 texture gives 500*667/1000 = 333.
                        layout.preferredHeight = 500 * lPhoto.texture.height / lPhoto.texture.width;
                        layout.preferredWidth = 500;
                    }
                    else
                    {
                        lPhoto.gameObject.SetActive(false);
                    }
                }
                else
                {
                    lPhoto.gameObject.SetActive(false);
                }
            }
            else if (CurrentData.ContentNode[cImagesTag].Count > 1)
            {
                lPhoto.gameObject.SetActive(false);
                lViewer.gameObject.SetActive(true);
                List<string> lVideos = new List<string>();
                List<Texture2D> lImages = new List<Texture2D>();

                // Entries are split by IsVideo into two lists, each keeping its source order. One
                // frame is yielded per entry, so loading spreads across frames.
                for (int i = 0; i < CurrentData.ContentNode[cImagesTag].Count; i++)
                {
                    if (MediaManager.GetInstance().IsVideo(CurrentData.ContentNode[cImagesTag][i]))
                    {
                        lVideos.Add(MediaManager.GetInstance().GetVideo(CurrentData.ContentNode[cImagesTag][i].Value));
                    }
                    else
                    {
                        lImages.Add(MediaManager.GetInstance().GetTexture(CurrentData.ContentNode[cImagesTag][i].Value));
                    }
                    yield return null;
                }

                // The viewer height is set to 281 before the items are handed over.
                lViewer.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 281);
                lViewer.SetItems(lImages, lVideos);


            }
            else
            {
                lViewer.gameObject.SetActive(false);
                lPhoto.gameObject.SetActive(false);
            }
        }
        else
        {
            lViewer.gameObject.SetActive(false);
            lPhoto.gameObject.SetActive(false);
        }

    }

    public void Select(DataNode pNode)
    {
        // Do nothing ?
    }


    public IEnumerator OnOpen()
    {
        // lTime is elapsed time divided by 0.2 seconds. Lerp clamps it, and the final assignments
        // snap to zero once it reaches 1. After 0.1 seconds lTime is 0.5 and both offsets sit at
        // (-250, 0).
        float lStartTime = Time.time;
        float lTime = 0;
        while (lTime < 1)
        {
            lTime = (Time.time - lStartTime) / 0.2f;
            RectTr.offsetMin = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            RectTr.offsetMax = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            yield return null;
        }
        RectTr.offsetMin = Vector2.zero;
        RectTr.offsetMax = Vector2.zero;
    }


    /// <summary>
    /// Mirrors OnOpen, sliding from zero back to the -500 offset.
    /// </summary>
    public IEnumerator OnClose()
    {
        float lStartTime = Time.time;
        float lTime = 0;
        while (lTime < 1)
        {
            lTime = (Time.time - lStartTime) / 0.2f;
            RectTr.offsetMin = Vector2.Lerp(Vector2.zero, new Vector2(-500, 0), lTime);
            RectTr.offsetMax = Vector2.Lerp(Vector2.zero, new Vector2(-500, 0), lTime);
            yield return null;
        }
        RectTr.offsetMin = new Vector2(-500, 0);
        RectTr.offsetMax = new Vector2(-500, 0);
        // After the slide, the node is unset from each module that exists, independent of the
        // simulation and mail flags Init read. The panel is destroyed last.
        SimulationModule lSimuMod;
        if (BaseApplication.GetModule<SimulationModule>(out lSimuMod))
        {
            lSimuMod.UnsetTrack(CurrentData);
        }
        DownloadModule lMailMod;
        if (BaseApplication.GetModule<DownloadModule>(out lMailMod))
        {
            lMailMod.UnsetData(CurrentData);
        }
        Destroy(gameObject);
        yield return null;
    }

    public void Deselect(DataNode pNode)
    {
        // Do nothing ?
    }


}
