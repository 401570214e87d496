/*
 * A breadcrumb entry with a title, a background colour and an icon, all taken from the node's
 * breadcrumb style. Clicking it asks the application's menu manager to navigate to the node. Init
 * must run before the OnOpen and OnClose coroutines, because it sets RectTr and starts the item at
 * zero height. OnOpen grows the item to 60, and OnClose shrinks it and destroys it. Select and
 * Deselect do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IconBreadcrumb : MonoBehaviour, IMenu {
    
    private Text mTitle;
    private Image mBackground;
    private Image mIcon;

    public RectTransform RectTr { get; set; }

    public DataNode CurrentData { get; set; }

    public bool IsPopup { get; set; }

    public bool IsSelected { get; set; }

    public void Deselect(DataNode pNode) {
    }

    public void Init(DataNode pDesc, Transform pParent) {
        // When Init is called again with the node already shown, it returns early, so no second
        // Button or click listener is added for that node.
        if (pDesc == CurrentData)
            return;

        CurrentData = pDesc;

        gameObject.AddComponent<Button>().onClick.AddListener(delegate() { OnClick(); });

        RectTr = GetComponent<RectTransform>();
        RectTr.SetParent(pParent);
        RectTr.localScale = Vector3.one;
        RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);

        mTitle = transform.Find("Title").GetComponent<Text>();
        mBackground = GetComponent<Image>();
        mTitle.text = pDesc.Name;
        mTitle.color = pDesc.Behaviour.BreadcrumbStyle.GetColor("fg-color", true);
        mBackground.color = pDesc.Behaviour.BreadcrumbStyle.GetColor("color", true);

        mIcon = transform.Find("Icon").GetComponent<Image>();
        mIcon.sprite = pDesc.Behaviour.BreadcrumbStyle.GetSprite("icon", true);
    }

    public IEnumerator OnOpen() {
        float lTime = 0f;
        float lStartTime = Time.time;

        while (lTime <= 1.0f) {
            // lTime is the elapsed time over 0.3 s. For example, after 0.15 s it is 0.5 and the
            // height is 30. Mathf.Lerp clamps its factor, so any frame past 0.3 s gives 60.
            lTime = (Time.time - lStartTime) / 0.3f;
            RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Lerp(0, 60, lTime));
            yield return null;
        }

        // Pins the height at exactly 60, whatever the timing of the last frame.
        RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
    }

    /// <summary>
    /// Shrinks the item to 0 over 0.3 s, then destroys it as SimpleBreadcrumb does.
    /// </summary>
    public IEnumerator OnClose() {
        float lTime = 0f;
        float lStartTime = Time.time;

        while (lTime <= 1.0f) {
            lTime = (Time.time - lStartTime) / 0.3f;
            RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Lerp(60, 0, lTime));
            yield return null;
        }

        RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
        Destroy(gameObject);
    }

    public void Select(DataNode pNode) {
    }

    private void OnClick () {
        // Passes the node itself to NavigateTo, not its Url as SimpleBreadcrumb does.
        BaseApplication.GetInstance().MenuMgr.NavigateTo (CurrentData);
    }
    }
