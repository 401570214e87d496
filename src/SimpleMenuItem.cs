/*
 * Shows one data node as a menu row holding only its name. Selecting tints the button with the
 * highlight colour and puts the node's map object, if any, into selected mode. Deselecting
 * restores white and normal mode. Init sets CurrentData and must run before selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SimpleMenuItem : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }
    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    UnityEngine.UI.Text mNameTxt;

    public void Init(DataNode pData, Transform pParent) {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        mNameTxt = transform.Find("ItemName").GetComponent<Text>();

        Url = pData.Url;

        mNameTxt.text = pData.Name;
    }

    public bool IsPopup { get { return false; } }
    public bool IsSelected { get; set; }

    public void Select(DataNode pNode) {
        // The early return makes Select idempotent, so the map object is not told twice.
        if (IsSelected) { return; }

        IsSelected = true;

        // Light grey, 203/255 per channel, is the default unless the main style has
        // highlight_color.
        Color lSelectedColor = new Color(203.0f / 255.0f, 203.0f / 255.0f, 203.0f / 255.0f);
        if (CurrentData.Behaviour.MainStyle.InfoExist("highlight_color"))
        {
            lSelectedColor = CurrentData.Behaviour.MainStyle.GetColor("highlight_color");
        }

        // ColorBlock is a value type, so the edited copy is written back to the button.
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
        // Deselect returns early unless the row is selected, so it never resets a row that was
        // never tinted.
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
