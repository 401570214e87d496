/*
 * Shows a node as a title entry holding only an icon sprite from the item style. It reports itself
 * as not a popup. Select and Deselect do nothing, so a title never shows a selected state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TitleItem : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }
    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    UnityEngine.UI.Image mIcon;

    public void Init(DataNode pData, Transform pParent) {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        mIcon = transform.Find("Icon").GetComponent<Image>();

        Url = pData.Url;

        mIcon.sprite = pData.Behaviour.MenuItemStyle.GetSprite("icon");
    }

    public bool IsPopup { get { return false; } }
    public bool IsSelected { get; set; }

    public void Select(DataNode pData) { }

    public void Deselect(DataNode pData) { }

    public IEnumerator OnOpen() {
        yield return null;
    }

    public IEnumerator OnClose() {
        yield return null;
    }
}
