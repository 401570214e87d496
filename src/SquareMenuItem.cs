/*
 * Shows one data node as a square tile with a name over a background image styled by the item
 * style. Selection only tints the button and leaves any map object unchanged. OnOpen applies text
 * styling, an optional height and an optional full-size background after one yielded frame. Init
 * must run first, since OnOpen reads CurrentData, RectTr and mBgImg.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SquareMenuItem : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }
    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    UnityEngine.UI.Text mNameTxt;
    UnityEngine.UI.Image mBgImg;

    public void Init(DataNode pData, Transform pParent) {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        mNameTxt = transform.Find("ItemName").GetComponent<Text>();
        mBgImg = transform.Find("Background").GetComponent<Image>();

        Url = pData.Url;

        mNameTxt.text = pData.Name;

        // The shared style helper applies the item style to the background image.
        ContentStyle.ApplyOnImg(pData.Behaviour.MenuItemStyle, ref mBgImg);
    }

    public bool IsPopup { get { return false; } }

    public bool IsSelected { get; set; }

    public void Select(DataNode pNode) {
        // The guard returns on a repeated Select, so the tint is applied once.
        if (IsSelected) { return; }

        IsSelected = true;

        // Light grey, 203/255 per channel, is used unless the main style sets highlight_color.
        Color lSelectedColor = new Color(203.0f / 255.0f, 203.0f / 255.0f, 203.0f / 255.0f);
        if (CurrentData.Behaviour.MainStyle.InfoExist("highlight_color"))
        {
            lSelectedColor = CurrentData.Behaviour.MainStyle.GetColor("highlight_color");
        }

        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = lSelectedColor;
        cb.highlightedColor = lSelectedColor;
        GetComponent<Button>().colors = cb;
    }

    public void Deselect(DataNode pNode) {
        if (!IsSelected) { return; }

        IsSelected = false;

        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = Color.white;
        cb.highlightedColor = Color.white;
        GetComponent<Button>().colors = cb;
    }

    public IEnumerator OnOpen() {
        yield return null;

        // The name text is styled here, after the frame wait, not in Init.
        Text lNameTxt = RectTr.Find("ItemName").GetComponent<Text>();
        ContentStyle.ApplyOnText(CurrentData.Behaviour.MenuItemStyle, ref lNameTxt);

        if(CurrentData.Behaviour.MenuItemStyle.InfoExist("height"))
        {
            RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, CurrentData.Behaviour.MenuItemStyle.GetInteger("height"));
        }

        // "fullicon" is compared without regard to case, so "True" and "TRUE" also match.
        if (CurrentData.Behaviour.MenuItemStyle.InfoExist("fullicon") && CurrentData.Behaviour.MenuItemStyle.GetString("fullicon").ToLower() == "true")
        {
            // Zero offsets with anchors from 0 to 1 stretch the background over the whole tile.
            mBgImg.rectTransform.anchoredPosition = Vector3.zero;
            mBgImg.rectTransform.anchorMin = Vector3.zero;
            mBgImg.rectTransform.anchorMax = Vector3.one;
            mBgImg.rectTransform.offsetMin = Vector3.zero;
            mBgImg.rectTransform.offsetMax = Vector3.zero;
        }
    }

    public IEnumerator OnClose() {
        yield return null;
    }
}
