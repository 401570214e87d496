/*
 * Shows one data node as a menu row with its name, an icon sprite and an arrow, both coloured from
 * the node's item style. Selection tints the button and switches the node's map object between
 * selected and normal modes. Init must run first, because Select and Deselect read CurrentData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IconMenuItem : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }
    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    UnityEngine.UI.Text mNameTxt;
    UnityEngine.UI.Image mIcon;
    UnityEngine.UI.Image mArrow;

    public void Init(DataNode pData, Transform pParent) {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        mNameTxt = transform.Find("ItemName").GetComponent<Text>();
        mIcon = transform.Find("Icon").GetComponent<Image>();
        // The child named "Image" is the row's arrow. It takes the same style colour as the icon.
        mArrow = transform.Find("Image").GetComponent<Image>();

        Url = pData.Url;

        mNameTxt.text = pData.Name;

        Color lColor = pData.Behaviour.MenuItemStyle.GetColor("color");
        mIcon.sprite = pData.Behaviour.MenuItemStyle.GetSprite("icon");
        mIcon.color = lColor;
        mArrow.color = lColor;
    }

    public bool IsPopup { get { return false; } }
    public bool IsSelected { get; set; }

    public void Select(DataNode pNode) {
        // The guard keeps a repeated Select from setting the map mode again.
        if (IsSelected) { return; }

        IsSelected = true;

        // The light grey default, 203/255 per channel, is used unless the main style defines
        // highlight_color.
        Color lSelectedColor = new Color(203.0f / 255.0f, 203.0f / 255.0f, 203.0f / 255.0f);
        if (CurrentData.Behaviour.MainStyle.InfoExist("highlight_color"))
        {
            lSelectedColor = CurrentData.Behaviour.MainStyle.GetColor("highlight_color");
        }

        // The ColorBlock struct is edited as a copy and then written back, or the button keeps its
        // old colours.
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
