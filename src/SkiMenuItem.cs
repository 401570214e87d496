/*
 * Shows one data node as a menu row with a name, an icon, a background colour and, when an
 * OpenCloseModule is registered, an open/closed indicator. Selection tints the button and switches
 * the node's map object between selected and normal modes. Init must run before Select or
 * Deselect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkiMenuItem : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }
    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    UnityEngine.UI.Text mNameTxt;
    UnityEngine.UI.Image mIcon;
    UnityEngine.UI.Image mBackground;

    public void Init(DataNode pData, Transform pParent) {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        mNameTxt = transform.Find("ItemName").GetComponent<Text>();
        mIcon = transform.Find("Icon").GetComponent<Image>();
        mBackground = transform.Find("Background").GetComponent<Image>();

        Url = pData.Url;

        mNameTxt.text = pData.Name;

        mIcon.sprite = pData.Behaviour.MenuItemStyle.GetSprite("icon");
        // Here the background colour is read from "bg-color", not "color", in the item style.
        mBackground.color = pData.Behaviour.MenuItemStyle.GetColor("bg-color");

        OpenCloseModule lOpenCloseModule;
        // Without a registered OpenCloseModule, the OpenClose child is left as the prefab set it.
        if (BaseApplication.GetModule<OpenCloseModule>(out lOpenCloseModule))
        {
            Image lOpenCloseImg = transform.Find("OpenClose").GetComponent<Image>();
            bool lIsOpen;
            // The indicator is visible only when the module has information for the node's content
            // "id". Its out value then picks the colour.
            lOpenCloseImg.gameObject.SetActive(lOpenCloseModule.GetInfoIfExists(pData.ContentNode["id"].Value, out lIsOpen));

            // The colour is set even when the indicator is hidden: green when open, red otherwise.
            if (lIsOpen)
            {
                lOpenCloseImg.color = Color.green;
            }
            else
            {
                lOpenCloseImg.color = Color.red;
            }
        }
    }

    public bool IsPopup { get { return false; } }
    public bool IsSelected { get; set; }

    public void Select(DataNode pData) {
        // A repeated Select returns here and leaves the map mode untouched.
        if (IsSelected) { return; }

        IsSelected = true;

        // The default highlight is light grey, 203/255 per channel, unless the main style defines
        // highlight_color.
        Color lSelectedColor = new Color(203.0f / 255.0f, 203.0f / 255.0f, 203.0f / 255.0f);
        if (CurrentData.Behaviour.MainStyle.InfoExist("highlight_color"))
        {
            lSelectedColor = CurrentData.Behaviour.MainStyle.GetColor("highlight_color");
        }

        // The button's colours are a struct copy, so the change is assigned back.
        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = lSelectedColor;
        cb.highlightedColor = lSelectedColor;
        GetComponent<Button>().colors = cb;

        if (CurrentData.MapObject != null)
        {
            CurrentData.MapObject.SetMode(MapObject.eMODE.SELECTED);
        }
    }

    public void Deselect(DataNode pData) {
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
