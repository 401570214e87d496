/*
 * Builds and animates a side panel that shows one route's details from a DataNode's JSON content.
 * Init must run first: it stores CurrentData and RectTr, which OnOpen and OnClose later use. Init
 * parks the panel 500 units to the left, starts loading the media, and registers the node with the
 * 3D display and with the simulation and download modules. It then fills each child block from the
 * content fields and hides any block whose field is absent. OnOpen slides the panel in over 0.2 s;
 * OnClose slides it back out, unregisters the node from both modules and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SimpleJSON;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

public class FicheRando : MonoBehaviour, IMenu
{
    /// <summary>
    /// Integer division, so any screen narrower than 1920 pixels gives 0, and 3840 gives 2.
    /// </summary>
    int tailleEcran = Screen.width / 1920;

    public DataNode CurrentData { get; set; }
    public RectTransform RectTr { get; set; }
    /// <summary>
    /// This sheet always reports itself as a non-popup menu.
    /// </summary>
    public bool IsPopup { get { return false; } }

    public bool IsSelected { get; set; }

    private const string cImagesTag = "images";


    public void Init(DataNode pData, Transform pParent)
    {
        // Calling Init again with the node already shown only refreshes the 3D display, so the
        // widgets are not filled a second time.
        if (CurrentData==pData)
        {
            BaseApplication.GetInstance().Disp3D.ShowData(CurrentData, false, true);
            return;
        }

        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();
        RectTr.SetParent(pParent);

        // Setting both offsets to -500 shifts the whole panel 500 units left without resizing it;
        // OnOpen starts its slide from this exact position.
        RectTr.offsetMin = new Vector2(-500, 0);
        RectTr.offsetMax = new Vector2(-500, 0);
        RectTr.localScale = Vector3.one;
        
        // The media loader runs on the shared coroutine object and spreads its loads over later
        // frames, while the rest of Init fills the other blocks in this same frame.
        CoroutineObject.GetInstance().StartCoroutine(SetPhotoAndVideo());

        BaseApplication.GetInstance().Disp3D.ShowData(CurrentData, false, true);

        DataNode node = pData;

        SimulationModule simulModule;
        // A missing "simulation" flag counts as enabled, so only a flag that reads as false keeps
        // the track out of the simulation module.
        if (node.FunctionNode["simulation"] == null || node.FunctionNode["simulation"].AsBool) 
        { 
            if (BaseApplication.GetModule<SimulationModule>(out simulModule))
            {
                simulModule.SetTrack(node);
            }
        }

        DownloadModule downModule;
        if (BaseApplication.GetModule<DownloadModule>(out downModule))
        {
            // OnClose unsets both the simulation track and the download data, so the two
            // registrations made here are undone when the sheet closes.
            downModule.SetData(pData);
        }

        //Titre
        transform.Find("TitleLine/Title").GetComponent<Text>().text = node.Name;

        //1ere ligne
        RectTransform firstLine = transform.Find("FirstLine").GetComponent<RectTransform>();

        //Balisage
        BalisageBloc balisage = firstLine.GetComponentInChildren<BalisageBloc>(); //Bloc balisage

        JSONNode balisageInfos = CurrentData.ContentNode["balisage"];
        // The waymark block appears only when the "balisage" object exists and has at least one
        // entry; otherwise it is hidden.
        if (balisageInfos != null && balisageInfos.Count != 0)
        {
            string text = "";
            if (balisageInfos["title"] != null)
            {
                text = balisageInfos["title"];
            }

            Sprite icon = null;
            if (balisageInfos["icon"] != null)
            {
                icon = MediaManager.GetInstance().GetSprite(balisageInfos["icon"]);
            }

            // Defaults are the main style's disc sprite and a white disc; a "color" entry can
            // replace both.
            Sprite rond = CurrentData.Behaviour.MainStyle.GetSprite("type_balisage", true);
            Color colorDisque = Color.white;

            if (balisageInfos["color"] != null)
            {
                string colStr = balisageInfos["color"];
                // A colour value containing a parenthesis is parsed directly as a colour. Any
                // other value is a style name: that style's "color_balisage" is used, or "color"
                // if it lacks one, together with its own disc sprite. An unknown style name leaves
                // the defaults in place.
                if (colStr.Contains("("))
                {
                    colorDisque = Utils.Str2Color(colStr);
                }
                else
                {
                    Style balisageStyle = Style.GetStyle(colStr);
                    if (balisageStyle != null)
                    {
                        if (balisageStyle.InfoExist("color_balisage"))
                        {
                            colorDisque = balisageStyle.GetColor("color_balisage", true);
                        }
                        else
                        {
                            colorDisque = balisageStyle.GetColor("color", true);
                        }

                        rond = balisageStyle.GetSprite("type_balisage", true);
                    }
                }

            }

            string text_icon = "";
            // The icon text is optional and defaults to an empty string.
            if (balisageInfos["txt_icon"] != null) text_icon = balisageInfos["txt_icon"].Value;
            balisage.SetInfos(text, rond, icon, colorDisque, text_icon);
        }
        else
        {
            balisage.gameObject.SetActive(false);
        }

        // $$ Difficulté
        DifficultyBloc difficulty = firstLine.GetComponentInChildren<DifficultyBloc>(); //Bloc difficulté
        JSONNode difficultyInfos = CurrentData.ContentNode["difficulty"];
        // The rating is read as an integer out of a maximum that defaults to 4. For example, value
        // 3 with no "max_value" shows 3 of 4 icons lit.
        if (difficultyInfos != null)
        {
            Sprite notationIcon = CurrentData.Behaviour.MainStyle.GetSprite("notation_icon", true);
            Sprite notationOff = CurrentData.Behaviour.MainStyle.GetSprite("notation_icon_off", true);
            string text = difficultyInfos["text"];
            int notation = difficultyInfos["value"].AsInt;
            int maxNotation = 4;
            if (difficultyInfos["max_value"]!=null)
            {
                maxNotation = difficultyInfos["max_value"].AsInt;
            }
            difficulty.SetInfos(text, notationIcon, notationOff, notation, maxNotation);
        }
        else
        {
            difficulty.gameObject.SetActive(false);
        }

        //$$ Type Traget_
        ImageAndTextBloc typeTrajet = firstLine.Find("TypeTrajet_ImageAndTextEntry").GetComponent<ImageAndTextBloc>();
        // This single style supplies the icons for both the route-type block and the bike-type
        // block below.
        Style typeTrajetStyle = Style.GetStyle("typeTrajet");

        if (CurrentData.ContentNode["type_trajet"]!=null)
        {
            Sprite iconTypeParcours = null;
            string infoTypeTrajet = LanguageManager.GetValue("TypeTrajet_Boucle");

            // Only "aller_simple" and "aller_retour" have their own label and icon; every other
            // value, including an unknown one, is shown as a loop.
            switch (CurrentData.ContentNode["type_trajet"].Value)
            {
                case "aller_simple":
                    infoTypeTrajet = LanguageManager.GetValue("TypeTrajet_Simple");
                    iconTypeParcours = typeTrajetStyle.GetSprite("aller_simple", true);
                    break;
                case "aller_retour":
                    infoTypeTrajet = LanguageManager.GetValue("TypeTrajet_AR");
                    iconTypeParcours = typeTrajetStyle.GetSprite("aller_retour", true);
                    break;
                default:
                    infoTypeTrajet = LanguageManager.GetValue("TypeTrajet_Boucle");
                    iconTypeParcours = typeTrajetStyle.GetSprite("boucle", true);
                    break;
            }
            typeTrajet.SetInfos(iconTypeParcours, infoTypeTrajet);
        }
        else
        {
            typeTrajet.gameObject.SetActive(false);
        }

        ImageAndTextBloc typeCyclo = firstLine.Find("TypeCyclo_ImageAndTextEntry").GetComponent<ImageAndTextBloc>();
        if (CurrentData.ContentNode["type_velo"] != null)
        {
            Sprite iconTypeVelo = null;
            string infoTypeTVelo = LanguageManager.GetValue("TypeVelo_Cyclo");
            // Only the exact value "VTT" selects the mountain-bike label and icon; any other value
            // falls back to the road-bike entry.
            switch (CurrentData.ContentNode["type_velo"].Value)
            {
                case "VTT":
                    infoTypeTVelo = LanguageManager.GetValue("TypeVelo_VTT");
                    iconTypeVelo = typeTrajetStyle.GetSprite("type_velo_vtt", true);
                    break;
                default:
                    infoTypeTVelo = LanguageManager.GetValue("TypeVelo_Cyclo");
                    iconTypeVelo = typeTrajetStyle.GetSprite("type_velo_cyclo", true);
                    break;
            }
            typeCyclo.SetInfos(iconTypeVelo, infoTypeTVelo);
        }
        else
        {
            typeCyclo.gameObject.SetActive(false);
        }

        // A resolvable "type_info" style overwrites the bike-type block and turns it back on even
        // when "type_velo" was absent. Its text always comes from the style's "info-fr" entry.
        if (CurrentData.ContentNode["type_info"]!=null)
        {
            Style typeInfoSt = Style.GetStyle(CurrentData.ContentNode["type_info"].Value);
            if (typeInfoSt!=null)
            {
                Sprite icon = typeInfoSt.GetSprite("icon", true);
                string text = typeInfoSt.GetString("info-fr");
                Color iconColor = Color.white;
                if (typeInfoSt.InfoExist("icon-color"))
                {
                    iconColor = typeInfoSt.GetColor("icon-color", true);
                }

                typeCyclo.SetInfos(icon, text, iconColor);
                typeCyclo.gameObject.SetActive(true);
            }
        }

        // Counts the children whose own active flag is set, which includes any block re-enabled
        // just above. Exactly 3 visible blocks give a 3-column grid; any other count gives 2
        // columns. For example, 4 visible blocks form two rows of two.
        CustomGridLayout grid = firstLine.GetComponent<CustomGridLayout>();
        int elementsCount = 0;
        for (int i = 0; i < firstLine.childCount; i++)
        {
            if (firstLine.GetChild(i).gameObject.activeSelf)
            {
                elementsCount++;
            }
        }
        if (elementsCount == 3)
        {
            grid.constraintCount = 3;
        }
        else
        {
            grid.constraintCount = 2;
        }

        //Infos duré distance

        InfosRandoBloc infosRandoBloc = GetComponentInChildren<InfosRandoBloc>(); //Bloc information


        // The content distance has its dot replaced by a comma, and a plain "0" is treated as no
        // value.
        string distance = node.ContentNode["distance"].Value.Replace('.', ',');
        if (distance.Equals("0"))
        {
            distance = "";
        }
        // With no usable distance in the content, a nonzero track length is used instead,
        // formatted with one decimal (12.34 becomes 12.3) using the current culture's decimal
        // separator.
        if ( string.IsNullOrEmpty(distance) && CurrentData.MapObject!=null&& CurrentData.MapObject is Track && ((Track)CurrentData.MapObject).Distance != 0)
        {
            distance = ((Track)CurrentData.MapObject).Distance.ToString("0.0");
        }

        string unite = "km";
        // Duration comes from "duree_chaine" first, then from "durationStr" when it is non-empty,
        // and finally from "duree".
        string tempsTraget = node.ContentNode["duree_chaine"].Value;
        if (string.IsNullOrEmpty(tempsTraget))
        {
            if (node.ContentNode["durationStr"] != null && !string.IsNullOrEmpty(node.ContentNode["durationStr"].Value))
            {
                tempsTraget = node.ContentNode["durationStr"].Value;
            }
            else
            {
                tempsTraget = node.ContentNode["duree"].Value;
            }
        }

        string altitude = node.ContentNode["denivele"].Value + "m";

        // When "denivele" is blank and the map object is a Track, the elevation becomes the
        // rounded span between its highest and lowest altitudes. For example, 812.6 and 240.2 give
        // 572.4, shown as "572m".
        if (string.IsNullOrEmpty(node.ContentNode["denivele"].Value.Trim()) && CurrentData.MapObject != null && CurrentData.MapObject is Track)
        {
            altitude = Mathf.RoundToInt( ((Track)CurrentData.MapObject).maxAltitude - ((Track)CurrentData.MapObject).minAltitude) + "m";
        }

        infosRandoBloc.SetInfos(distance, unite, tempsTraget, altitude);
        // The block colour is changed only when the main style defines "bloc_color"; otherwise the
        // block keeps its current colour.
        if (node.Behaviour.MainStyle.InfoExist("bloc_color"))
        {
            infosRandoBloc.SetColor(node.Behaviour.MainStyle.GetColor("bloc_color", true));
        }

        string text_fr;
        text_fr = node.ContentNode["description"].Value;

        //Description 
        DescriptionBloc descriptionBloc = GetComponentInChildren<DescriptionBloc>();
        descriptionBloc.SetDescription(text_fr);
        // An empty description hides its block but still passes the empty text to it.
        descriptionBloc.gameObject.SetActive(!string.IsNullOrEmpty(text_fr));



        //Depart
        TitleAndTextBloc departBloc = transform.Find ("Infos/TitleAndTextBloc_Departure").GetComponent<TitleAndTextBloc>();
        // "adresse" takes priority over "departure". Only a missing field hides the block, so an
        // empty string still shows the title.
        if (CurrentData.ContentNode["adresse"] != null)
        {
            departBloc.SetInfos(LanguageManager.GetValue("FicheRando_StartPoint"), CurrentData.ContentNode["adresse"].Value);
        }
        else if (CurrentData.ContentNode["departure"] != null)
        {
            departBloc.SetInfos(LanguageManager.GetValue("FicheRando_StartPoint"), CurrentData.ContentNode["departure"].Value);
        }
        else
        {
            departBloc.gameObject.SetActive(false);
        }

        ////Ville
        TitleAndTextBloc villeBloc = transform.Find ("Infos/TitleAndTextBloc_City").GetComponent<TitleAndTextBloc>();
        if (CurrentData.ContentNode["city"] != null)
        {
            villeBloc.SetInfos(LanguageManager.GetValue("FicheRando_City"), CurrentData.ContentNode["city"].Value);
        }
        else
        {
            villeBloc.gameObject.SetActive(false);
        }

        ////TopoGuide
        TitleAndTextBloc topoBloc = transform.Find ("Infos/TitleAndTextBloc_Topo").GetComponent<TitleAndTextBloc>();
        if (CurrentData.ContentNode["ref_topoguide"] != null)
        {
            topoBloc.SetInfos(LanguageManager.GetValue("FicheRando_Topo"), CurrentData.ContentNode["ref_topoguide"].Value);
        }
        else
        {
            topoBloc.gameObject.SetActive(false);
        }
        //Labels
        ImageAndTextGridBloc gridBloc = GetComponentInChildren<ImageAndTextGridBloc>();
        Dictionary<string, Sprite> texts = new Dictionary<string, Sprite>();
        JSONNode labels = CurrentData.ContentNode["labels"];

        // Labels are keyed by their text, so two labels resolving to the same text are shown once.
        for (int i=0;i<labels.Count;i++)
        {
            // Each label string is looked up as a style name, and a label is kept only when its
            // style defines both "icon" and "text".
            Style labelSt = Style.GetStyle(labels[i]);
            
            if (labelSt != null && labelSt.InfoExist("icon") && labelSt.InfoExist("text"))
            {
                string text_label = labelSt.GetString("text");
                // The text is localised by looking for a "text-" entry suffixed with the current
                // language code, and falls back to "text" when none exists.
                string LngCode = "text-" + LanguageManager.CurrentLanguage;
                if (labelSt.InfoExist(LngCode))
                {
                    text_label = labelSt.GetString(LngCode);
                }
                texts[text_label] = labelSt.GetSprite("icon", true);
            }
        
        }

        // The label grid receives the dictionary even when it is empty, and this block is never
        // hidden here.
        gridBloc.SetInfos(texts);
    }

    /// <summary>
    /// One media entry goes to the single photo, and two or more go to the viewer. When the entry
    /// list is empty or missing, both the photo and the viewer are hidden.
    /// </summary>
    private IEnumerator SetPhotoAndVideo()
    {
        ImageViewer lViewer = GetComponentInChildren<ImageViewer>();
        RawImage image = transform.Find("Photo").GetComponent<RawImage>();
        if (CurrentData.ContentNode[cImagesTag] != null)
        {
            if (CurrentData.ContentNode[cImagesTag].Count == 1)
            {
                lViewer.gameObject.SetActive(false);
                if (CurrentData.ContentNode[cImagesTag] != null)
                {
                    // A texture that fails to load leaves the photo hidden.
                    image.texture = MediaManager.GetInstance().GetTexture(CurrentData.ContentNode[cImagesTag][0]);
                    if (image.texture != null)
                    {
                        image.gameObject.SetActive(true);
                        LayoutElement lLayout = image.gameObject.AddComponent<LayoutElement>();
                        // The photo is laid out 500 units wide with its height scaled to keep the
                        // aspect ratio, using integer arithmetic. For example, a 1200×800 texture
                        // gives 500*800/1200 = 333.
                        lLayout.preferredHeight = 500 * image.texture.height / image.texture.width;
                        lLayout.preferredWidth = 500;
                    }
                    else
                    {
                        image.gameObject.SetActive(false);
                    }
                }
                else
                {
                    image.gameObject.SetActive(false);
                }
            }
            else if (CurrentData.ContentNode[cImagesTag].Count > 1)
            {
                image.gameObject.SetActive(false);
                lViewer.gameObject.SetActive(true);
                List<string> lVideos = new List<string>();
                List<Texture2D> lImages = new List<Texture2D>();
                for (int i = 0; i < CurrentData.ContentNode[cImagesTag].Count; i++)
                {
                    // Each entry is sorted as either a video or an image, and loads are kept even
                    // if they return nothing. The order within each list follows the entry order.
                    if (MediaManager.GetInstance().IsVideo(CurrentData.ContentNode[cImagesTag][i]))
                    {
                        lVideos.Add(MediaManager.GetInstance().GetVideo(CurrentData.ContentNode[cImagesTag][i].Value));
                    }
                    else
                    {
                        lImages.Add(MediaManager.GetInstance().GetTexture(CurrentData.ContentNode[cImagesTag][i].Value));
                    }
                    // Waiting one frame per entry spreads the media loading across frames instead
                    // of stalling a single frame.
                    yield return null;
                }
                // The shared coroutine object outlives a sheet closed meanwhile.
                if (lViewer == null)
                    yield break;
                // The viewer's height is fixed at 281 along its current anchors before its items
                // are set.
                lViewer.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 281);
                lViewer.SetItems(lImages, lVideos);
            }
            else
            {
                lViewer.gameObject.SetActive(false);
                image.gameObject.SetActive(false);
            }
        }
        else
        {
            lViewer.gameObject.SetActive(false);
            image.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Selection has no effect on this sheet; Deselect below is empty as well.
    /// </summary>
    public void Select(DataNode pNode)
    {

    }

    public IEnumerator OnOpen()
    {
        float lStartTime = Time.time;
        float lTime = 0;

        while (lTime < 1)
        {
            // Elapsed time is normalised over 0.2 s, and Lerp clamps it to 1. For example, 0.1 s
            // in gives t = 0.5 and offsets of -250.
            lTime = (Time.time - lStartTime) / 0.2f;
            RectTr.offsetMin = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            RectTr.offsetMax = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            yield return null;
        }

        // Snapping to exactly zero after the loop removes any remainder from the last interpolated
        // frame.
        RectTr.offsetMin = Vector2.zero;
        RectTr.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Slides the panel back to -500 with the same 0.2 s timing as OnOpen, in reverse.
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

        // The track and data are unset after the slide ends, so the panel stays registered while
        // it is still visible.
        SimulationModule simulModule;
        if (BaseApplication.GetModule<SimulationModule>(out simulModule))
        {
            simulModule.UnsetTrack(CurrentData);
        }

        DownloadModule downModule;
        if (BaseApplication.GetModule<DownloadModule>(out downModule))
        {
            downModule.UnsetData(CurrentData);
        }

        // Destroying the panel ends the sheet; a later open needs a new instance and a fresh Init.
        Destroy(gameObject);

        yield return null;
    }

    public void Deselect(DataNode pNode)
    {

    }
}
