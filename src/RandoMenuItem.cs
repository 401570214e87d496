/*
 * Shows one data node as a menu row with its name, an info text and a background colour. Init
 * chooses the info from a chain of content fields, then from the track distance, and hides it when
 * neither is found. The background colour comes from a style named in the content, or else from
 * the item style. Selection tints the button and switches the node's map object mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RandoMenuItem : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }
    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    UnityEngine.UI.Text mNameTxt;
    UnityEngine.UI.Text mInfoTxt;
    UnityEngine.UI.Image mBackground;
        
    public void Init(DataNode pData, Transform pParent) {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        mNameTxt = transform.Find("ItemName").GetComponent<Text>();
        mInfoTxt = transform.Find("InfoTxt").GetComponent<Text>();
        mBackground = transform.Find("Background").GetComponent<Image>();

        Url = pData.Url;

        mNameTxt.text = pData.Name;

        // The key is chosen in this order: the style's override-key; then "durationStr" when it is
        // present and non-empty; otherwise "duree".
        string lKeyName = pData.Behaviour.MenuItemStyle.GetString("override-key");
        if (string.IsNullOrEmpty(lKeyName))
        {
            if (pData.ContentNode["durationStr"] != null && !string.IsNullOrEmpty(pData.ContentNode["durationStr"].Value))
            {
                lKeyName = "durationStr";
            }
            else
            {
                lKeyName = "duree";
            }
        }

        // An empty chosen field counts as missing. The info then falls back to the track's
        // distance. "0 km" rounds to a whole number and adds " km", so 12.6 shows as "13 km".
        if (pData.ContentNode[lKeyName] != null && !string.IsNullOrEmpty(pData.ContentNode[lKeyName].Value)) {
            mInfoTxt.text = pData.ContentNode[lKeyName].Value.Trim();
            mInfoTxt.gameObject.SetActive(true);
        }
        else if (pData.MapObject != null && pData.MapObject as Track != null) {
            mInfoTxt.text = (pData.MapObject as Track).Distance.ToString("0 km");
            mInfoTxt.gameObject.SetActive(true);
        }
        else {
            // Without a field value or a Track map object, the info text is hidden.
            mInfoTxt.gameObject.SetActive(false);
        }

        // The content's "color" value is a style name, and that style's "color" entry is used.
        // With neither this nor an item style colour, the prefab's background colour stays.
        if(pData.ContentNode["color"] != null){
            mBackground.color = Style.GetStyle(pData.ContentNode["color"].Value).GetColor("color");
        }else if (pData.Behaviour.MenuItemStyle.InfoExist("color"))
        {
            mBackground.color = pData.Behaviour.MenuItemStyle.GetColor("color");
        }
    }

    public bool IsPopup { get { return false; } }
    public bool IsSelected { get; set; }

    public void Select(DataNode pNode) {
        // Repeated Select calls return early, so the map object mode is set only once.
        if (IsSelected) { return; }

        IsSelected = true;

        // The light grey default, 203/255 per channel, is overridden by the main style's
        // highlight_color.
        Color lSelectedColor = new Color(203.0f / 255.0f, 203.0f / 255.0f, 203.0f / 255.0f);
        if(CurrentData.Behaviour.MainStyle.InfoExist("highlight_color"))
        {
            lSelectedColor = CurrentData.Behaviour.MainStyle.GetColor("highlight_color");
        }
        // The ColorBlock copy must be assigned back to the button to apply.
        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = lSelectedColor;
        cb.highlightedColor = lSelectedColor;
        GetComponent<Button>().colors = cb;

        if (CurrentData.MapObject != null)
        {
            CurrentData.MapObject.SetMode(MapObject.eMODE.SELECTED);
        }
    }

    public void Deselect(DataNode pNode) {
        if (!IsSelected) { return; }

        IsSelected = false;

        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = Color.white;
        cb.highlightedColor = Color.white;
        GetComponent<Button>().colors = cb;

        if (CurrentData.MapObject != null)
        {
            CurrentData.MapObject.SetMode(MapObject.eMODE.NORMAL);
        }
    }

    public IEnumerator OnOpen() {
        yield return null;
    }

    public IEnumerator OnClose() {
        yield return null;
    }
}
