/*
 * Builds and animates a side panel for a service or place entry, reading a DataNode's JSON
 * content. Init stores the node and RectTransform, parks the panel 500 units left, and starts a
 * coroutine on this component. The coroutine fills the blocks in groups a frame apart: title and
 * stars, then media, then description, contact, payment, languages and QR code, then text and list
 * sections, and finally labels. Any section without data is hidden. OnOpen slides in over 0.2 s
 * and marks the map object SELECTED; OnClose slides out, sets it back to NORMAL and destroys the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SimpleJSON;
using System;
using System.Text;
using System.Collections.Generic;

public class FicheServiceBase : MonoBehaviour, IMenu
{
    private const string cNotationTag = "notation";
    private const string cImagesTag = "images";
    private const string cDescriptionTag = "description";
    private const string cOpeningTag = "opening";
    private const string cPriceTag = "prices";
    private const string cAddressTag = "address";
    private const string cMailTag = "mails";
    private const string cWebTag = "web";
    private const string cPhoneTag = "phone";
    private const string cLanguageTag = "languages";
    private const string cPaymentTag = "payment";
    private const string cEquipmentTag = "equipment";
    private const string cOtherTag = "other_infos";
    public DataNode CurrentData { get; set; }
    public RectTransform RectTr { get; set; }
    /// <summary>
    /// This sheet always reports itself as a non-popup menu.
    /// </summary>
    public bool IsPopup { get { return false; } }

    public bool IsSelected { get; set; }

    public void Init(DataNode pData, Transform pParent)
    {
        // Re-initialising with the node already shown does nothing at all, so blocks that were
        // hidden or filled stay as they are.
        if (pData == CurrentData)
        {
            return;
        }

        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();
        RectTr.SetParent(pParent);

        RectTr.offsetMin = new Vector2(-500, 0);
        RectTr.offsetMax = new Vector2(-500, 0);
        RectTr.localScale = Vector3.one;
        // The filling coroutine runs on this component itself, so Unity stops it if the panel's
        // object is destroyed or deactivated.
        StartCoroutine(Initialazing());
    }

    /// <summary>
    /// Each yield splits the work so that the title, the media start, the fixed blocks and the list
    /// blocks run in separate frames. The media coroutine then continues alongside the later
    /// groups.
    /// </summary>
    private IEnumerator Initialazing()
    {
        SetTitleAndNotation();
        yield return null;

        StartCoroutine(SetPhotoAndVideo());
        yield return null;
        
        SetDescription();
        SetInfos();
        SetQRCompanion();

        yield return null;

        SetTitleAndTextBloc(cOpeningTag, "Ouverture_TitleAndTextBloc", LanguageManager.GetValue("FicheService_Opening"));
        SetTitleAndTextBloc(cPriceTag, "Tarif_TitleAndTextBloc", LanguageManager.GetValue("FicheService_Prices"));
        SetTitleAndTextBloc(cOtherTag, "InfoSup_TitleAndTextBloc", LanguageManager.GetValue("FicheService_Other"));

        yield return null;
  
        SetTitleAndGridTextBloc(cEquipmentTag, "Equipment_TitleAndGridTextBloc", LanguageManager.GetValue("FicheService_Equipment"));
        SetTitleAndGridTextBloc("service", "Service_TitleAndGridTextBloc", LanguageManager.GetValue("FicheService_Service"));

        SetLabels();
    }

    private void SetQRCompanion()
    {
        // The QR code is generated only when the JSON has an "origin" and the function node's
        // "qrcode" flag is true. It encodes the origin's id at size 512 with the two colours
        // given; otherwise the whole companion block is hidden.
        if(CurrentData.JSONNode["origin"] != null && CurrentData.FunctionNode["qrcode"] != null && CurrentData.FunctionNode["qrcode"].AsBool)
        {
            transform.Find("QRCodeCompanion/BackQR/QR").GetComponent<Image>().sprite = Utils.StringToQRCode(CurrentData.JSONNode["origin"]["id"],Color.white,Color.black,512);
        }
        else
        {
            transform.Find("QRCodeCompanion").gameObject.SetActive(false);
        }
    }
    

    private void SetLabels()
    {
        ImageAndTextGridBloc gridBloc = GetComponentInChildren<ImageAndTextGridBloc>();
        Dictionary<string, Sprite> texts = new Dictionary<string, Sprite>();
        JSONNode labels = CurrentData.ContentNode["labels"];
        if (labels != null)
        {
            for (int i = 0; i < labels.Count; i++)
            {
                // A label's "ref" field, when present, names its style; if that yields no style,
                // the label value itself is tried as a style name. Labels that resolve to no style
                // are skipped.
                Style labelSt = labels[i]["ref"] != null ? Style.GetStyle(labels[i]["ref"]) : null;
                if (labelSt == null)
                {
                    labelSt = Style.GetStyle(labels[i]);
                }
                if (labelSt != null)
                {
                    string text_label = labelSt.GetString("text_label");
                    // Labels are keyed by "text_label", so two labels sharing it are shown once.
                    texts[text_label] = labelSt.GetSprite("label_icon", true);
                }
            }
        }
        // Unlike the route sheet, the label grid is hidden when no label resolved.
        if (texts.Count > 0)
        {
            gridBloc.SetInfos(texts);
        }
        else
        {
            gridBloc.gameObject.SetActive(false);
        }
    }



    private void SetTitleAndNotation()
    {
        Text title = transform.Find("TitleLine/nameLine/nom").GetComponent<Text>();
        Text subtitle = transform.Find("TitleLine/typeLine/type").GetComponent<Text>();

        title.text = CurrentData.Name;
        // Any exception while reading "type" leaves an empty subtitle, and an empty subtitle is
        // hidden.
        try
        {
            subtitle.text = CurrentData.ContentNode["type"].Value;
        }
        catch
        {
            subtitle.text = "";
        }
        subtitle.gameObject.SetActive(!string.IsNullOrEmpty(subtitle.text));

        // Notation
        Transform notationParent = transform.Find("TitleLine/typeLine/notation");
        // The rating row is cleared from the last child back to the first before the stars are
        // added; each child is taken out of the row at once, as Destroy takes effect only at the
        // end of the frame, so the count check below sees only the new stars.
        for (int i = notationParent.childCount - 1; i >= 0; i--)
        {
            Destroy(notationParent.GetChild(i).gameObject);
            notationParent.GetChild(i).SetParent(null);
        }

        if (CurrentData.ContentNode[cNotationTag] != null)
        {
            try
            {
                // The star count is the integer value of "notation", so 3 gives three star images.
                // A value of 0 adds none and the row is hidden below.
                int notationAsInt = CurrentData.ContentNode[cNotationTag].AsInt;
                for (int i = 0; i < notationAsInt; i++)
                {
                    // Each star uses the bundled resource sprite unless the main style defines
                    // "notation_icon".
                    Sprite star = Resources.Load<Sprite>("FicheServiceBase_notation");
                    if (CurrentData.Behaviour.MainStyle.InfoExist("notation_icon"))
                    {
                        star = CurrentData.Behaviour.MainStyle.GetSprite("notation_icon", true);
                    }
                    CreateImage(star).transform.SetParent(notationParent);
                }
            }
            catch
            {
                Debug.Log("Error with the key : " + cNotationTag + " (Fiche : " + CurrentData.Id + "), is not an integer.");
            }
        }
        notationParent.gameObject.SetActive(notationParent.childCount != 0);
    }

    /// <summary>
    /// Returns a new, unparented object carrying only an Image, so the caller must parent it for it
    /// to appear in the layout.
    /// </summary>
    private GameObject CreateImage(Sprite pSprite)
    {
        GameObject image = new GameObject("Image");

        image.AddComponent<Image>().sprite = pSprite;

        return image;
    }

    private void SetDescription()
    {
        DescriptionBloc description = GetComponentInChildren<DescriptionBloc>();
        // The description block is hidden when the field is missing or empty.
        if (CurrentData.ContentNode[cDescriptionTag] != null && !string.IsNullOrEmpty(CurrentData.ContentNode[cDescriptionTag].Value))
        {
            description.SetDescription(CurrentData.ContentNode[cDescriptionTag].Value);
        }
        else
        {
            description.gameObject.SetActive(false);
        }
    }
    

    /// <summary>
    /// Loads media in the same way as the route sheet, but also tracks whether any load succeeded.
    /// When every load returns nothing, both the viewer and the photo are hidden instead of showing
    /// an empty viewer.
    /// </summary>
    private IEnumerator SetPhotoAndVideo()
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
                    if (lPhoto.texture != null)
                    {
                        lPhoto.gameObject.SetActive(true);
                        LayoutElement lLayout = lPhoto.gameObject.AddComponent<LayoutElement>();
                        // The photo is 500 units wide and its height keeps the aspect ratio with
                        // integer arithmetic; for example, 800×600 gives 500*600/800 = 375.
                        lLayout.preferredHeight = 500 * lPhoto.texture.height / lPhoto.texture.width;
                        lLayout.preferredWidth = 500;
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

                bool thereIsMedia = false;

                for (int i = 0; i < CurrentData.ContentNode[cImagesTag].Count; i++)
                {
                    if (MediaManager.GetInstance().IsVideo(CurrentData.ContentNode[cImagesTag][i]))
                    {
                        lVideos.Add(MediaManager.GetInstance().GetVideo(CurrentData.ContentNode[cImagesTag][i].Value));
                        // The flag turns true once any single video or image load returns a
                        // non-null result; failed loads are still added to the lists.
                        thereIsMedia |= lVideos[lVideos.Count - 1] != null;
                    }
                    else
                    {
                        lImages.Add(MediaManager.GetInstance().GetTexture(CurrentData.ContentNode[cImagesTag][i].Value));
                        thereIsMedia |= lImages[lImages.Count - 1] != null;
                    }
                    // Waiting one frame per entry spreads the loading cost across frames.
                    yield return null;
                }

                if (thereIsMedia)
                {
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
        else
        {
            lViewer.gameObject.SetActive(false);
            lPhoto.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shared by the opening-hours, prices and other-info sections: the block shows the given title
    /// and the field's text, or hides when the field is missing or empty.
    /// </summary>
    private void SetTitleAndTextBloc(string pJSonTag, string pObjPath, string pTitle)
    {
        TitleAndTextBloc textBloc = transform.Find(pObjPath).GetComponent<TitleAndTextBloc>();
        if (CurrentData.ContentNode[pJSonTag] != null && !string.IsNullOrEmpty(CurrentData.ContentNode[pJSonTag].Value))
        {
            textBloc.SetInfos(pTitle, CurrentData.ContentNode[pJSonTag].Value);
        }
        else
        {
            textBloc.gameObject.SetActive(false);
        }
    }

    private void SetInfos()
    {
        InfosServiceBloc infos = GetComponentInChildren<InfosServiceBloc>();

        // Each missing contact field becomes an empty string rather than null before the contact
        // record is built.
        string address = "";
        if (CurrentData.ContentNode[cAddressTag] != null)
        {
            address = CurrentData.ContentNode[cAddressTag].Value;
        }

        string mail = "";
        if (CurrentData.ContentNode[cMailTag] != null)
        {
            mail = CurrentData.ContentNode[cMailTag];
        }

        string web = "";
        if (CurrentData.ContentNode[cWebTag] != null)
        {
            web = CurrentData.ContentNode[cWebTag];
        }

        string phone = "";
        if (CurrentData.ContentNode[cPhoneTag] != null)
        {
            phone = CurrentData.ContentNode[cPhoneTag];
        }

        ContactInfos contact = new ContactInfos(address, mail, web, phone);

        List<string> language = new List<string>();
        // The language and payment arrays are flattened to string lists in their original order; a
        // missing array gives an empty list.
        if (CurrentData.ContentNode[cLanguageTag] != null)
        {
            for (int i = 0; i < CurrentData.ContentNode[cLanguageTag].Count; i++)
            {
                language.Add(CurrentData.ContentNode[cLanguageTag][i].Value);
            }
        }

        List<string> payment = new List<string>();
        if (CurrentData.ContentNode[cPaymentTag] != null)
        {
            for (int i = 0; i < CurrentData.ContentNode[cPaymentTag].Count; i++)
            {
                payment.Add(CurrentData.ContentNode[cPaymentTag][i].Value);
            }
        }

        infos.SetInfos(contact, language, payment);

        // Unlike the route sheet, the colour is applied without first checking that "bloc_color"
        // exists.
        infos.SetColor(CurrentData.Behaviour.MainStyle.GetColor("bloc_color", true));

    }

    private void SetTitleAndGridTextBloc(string pJSonTag, string pObjPath, string pTitle)
    {
        // When the path exists but has no grid block, the error is logged and the section is left
        // untouched rather than hidden.
        TitleAndGridTextBloc titleBloc = transform.Find(pObjPath).GetComponent<TitleAndGridTextBloc>();

        if (titleBloc == null)
        {
            Debug.LogError("Object (" + pObjPath + ") doesn't contains TitleAndGridTextBloc");
            return;
        }

        // An empty resulting list hides the section, and a non-empty one fills it with the given
        // title.
        List<string> data = Utils.CreateListFromJSONTable(CurrentData.ContentNode[pJSonTag]);
        if (data.Count != 0)
        {
            titleBloc.SetInfos(pTitle, data);
        }
        else
        {
            titleBloc.gameObject.SetActive(false);
        }
    }

    public IEnumerator OnOpen()
    {
        float lStartTime = Time.time;
        float lTime = 0;

        while (lTime < 1)
        {
            // The slide is normalised over 0.2 s with Lerp clamping at 1; for example, 0.05 s in
            // gives t = 0.25 and offsets of -375.
            lTime = (Time.time - lStartTime) / 0.2f;
            RectTr.offsetMin = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            RectTr.offsetMax = Vector2.Lerp(new Vector2(-500, 0), Vector2.zero, lTime);
            yield return null;
        }

        RectTr.offsetMin = Vector2.zero;
        RectTr.offsetMax = Vector2.zero;

        // Once the slide-in ends, the map object is switched to SELECTED, and it is reset to NORMAL
        // when the sheet closes.
        if (CurrentData.MapObject != null)
        {
            CurrentData.MapObject.SetMode(MapObject.eMODE.SELECTED);
        }
    }

    /// <summary>
    /// Explicit interface implementation, so this close animation is reachable only through an
    /// IMenu reference.
    /// </summary>
    IEnumerator IMenu.OnClose()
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

        // The map object is reset to NORMAL only after the slide-out finishes, matching the
        // SELECTED mode set at the end of OnOpen.
        if (CurrentData.MapObject != null)
        {
            CurrentData.MapObject.SetMode(MapObject.eMODE.NORMAL);
        }

        if (gameObject != null)
        {
            Destroy(gameObject);
        }

        yield return null;
    }

    /// <summary>
    /// Selection has no effect on this sheet; Deselect below is empty as well.
    /// </summary>
    public void Select(DataNode pNode)
    {

    }

    public void Deselect(DataNode pNode)
    {

    }
}
