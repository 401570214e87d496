/*
 * Shows one node as an image-only menu entry whose sprite comes from the item style. Select and
 * Deselect do nothing. OnOpen sets the entry's height from the style, when the style gives one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageMenuItem : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }
    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    UnityEngine.UI.Image mImg;
    UnityEngine.UI.Image mBackground;

    public void Init(DataNode pData, Transform pParent) {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        mImg = transform.Find("Image").GetComponent<Image>();
        mImg.sprite = pData.Behaviour.MenuItemStyle.GetSprite("img");

        Url = pData.Url;
    }

    public IEnumerator OnOpen() {
        // The height is applied only after one yielded frame, not in Init.
        yield return null;

        if (CurrentData.Behaviour.MenuItemStyle.InfoExist("height"))
        {
            // The style's integer height replaces the entry's vertical size and keeps the current
            // anchors.
            RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, CurrentData.Behaviour.MenuItemStyle.GetInteger("height"));
        }
    }

    public bool IsPopup { get { return false; } }

    public bool IsSelected { get; set; }

    public void Select(DataNode pNode) { }

    public void Deselect(DataNode pNode) { }

    public IEnumerator OnClose() {
        yield return null;
    }
}
