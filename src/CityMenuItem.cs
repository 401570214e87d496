/*
 * Shows one data node as a menu row with its name and an optional complement text taken from the
 * node's content. Selecting tints the row's button and puts the node's map object, if it has one,
 * into selected mode; deselecting restores white and normal mode. Init must run before Select or
 * Deselect, since both read CurrentData set there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CityMenuItem : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }
    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    UnityEngine.UI.Text mNameTxt;
    UnityEngine.UI.Text mComplementTxt;

    public void Init(DataNode pData, Transform pParent) {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        mNameTxt = transform.Find("ItemName").GetComponent<Text>();
        mComplementTxt = transform.Find("ItemComplement").GetComponent<Text>();

        Url = pData.Url;

        mNameTxt.text = pData.Name;

        // The item style can name the content field shown as complement; when it names none, the
        // field "commune" is used.
        string lKeyName = pData.Behaviour.MenuItemStyle.GetString("override-key");
        if(string.IsNullOrEmpty(lKeyName)) { lKeyName = "commune"; }

        // A missing field hides the complement text; a field that is present is shown trimmed,
        // even when its value is empty.
        if (pData.ContentNode[lKeyName] != null) {
            mComplementTxt.text = pData.ContentNode[lKeyName].Value.Trim();
            mComplementTxt.gameObject.SetActive(true);
        }
        else {
            mComplementTxt.gameObject.SetActive(false);
        }
    }

    public bool IsPopup { get { return false; } }
    public bool IsSelected { get; set; }

    public void Select(DataNode pNode) {
        // Repeated Select calls return here, so the tint and the map mode change only once per
        // change of state.
        if (IsSelected) { return; }

        IsSelected = true;

        // The default highlight is light grey, 203/255 or about 0.8 per channel. It is replaced
        // when the main style defines highlight_color.
        Color lSelectedColor = new Color(203.0f / 255.0f, 203.0f / 255.0f, 203.0f / 255.0f);
        if (CurrentData.Behaviour.MainStyle.InfoExist("highlight_color"))
        {
            lSelectedColor = CurrentData.Behaviour.MainStyle.GetColor("highlight_color");
        }

        // ColorBlock is a struct, so the copy must be assigned back to the button for the tint to
        // take effect.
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

    IEnumerator IMenu.OnClose() {
        yield return null;
    }
}
