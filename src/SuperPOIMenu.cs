/*
 * Shows a two-stage pop-up over a grouped map marker: first a ring of category buttons, then a
 * pager that steps through the nodes of the chosen category. SetData groups the given nodes by
 * their "poi" style string, builds one ring button per group plus a close button, and starts the
 * ring's open animation. Clicking a group button fills the pager and turns it toward that button.
 * Update keeps the whole menu pinned above the referenced object every frame. Opening and closing
 * run as coroutines, so StopAllCoroutines is called before a new marker or a new click replaces
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;

public class SuperPOIMenu : MonoBehaviour
{
    private const int maxChara = 25;

    private static SuperPOIMenu mInstance;
    /// <summary>
    /// Created lazily on first access from the SuperPOIMenu prefab in Resources. The prefab must
    /// carry this component and every child path that Init looks up.
    /// </summary>
    public static SuperPOIMenu Instance
    {
        get
        {
            if (mInstance == null)
            {
                GameObject rootGo = Instantiate(Resources.Load<GameObject>("SuperPOIMenu"));
                rootGo.transform.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
                // Moved first among the canvas children, so every later sibling draws over the
                // menu.
                rootGo.transform.SetAsFirstSibling();
                mInstance = rootGo.GetComponent<SuperPOIMenu>();
                // Init runs here, before any caller can reach the instance.
                mInstance.Init();
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Caches parts of the prefab hierarchy by path: Radial with Circle2, and Vertical with SPOI_BG
    /// and Selector. SPOI_BG holds LeftButton, RightButton and the Text. Both menus start hidden.
    /// </summary>
    void Init()
    {
        CurrentNodes = new List<DataNode>();
        mCircle2 = transform.Find("Radial/Circle2").gameObject;
        mCircle2.SetActive(false);

        mRadialRT    = transform.Find("Radial").GetComponent<RectTransform>();
        mVerticalRT  = transform.Find("Vertical").GetComponent<RectTransform>();
        mVerticalBulleRT = transform.Find("Vertical/SPOI_BG").GetComponent<RectTransform>();
        mVerticalSelectorRT = transform.Find("Vertical/Selector").GetComponent<RectTransform>();

        mVerticalLeftButton = mVerticalBulleRT.Find("LeftButton").GetComponent<Button>();
        mVerticalLeftButton.onClick.AddListener(() => VerticalPrevious());
        mVerticalRightButton = mVerticalBulleRT.Find("RightButton").GetComponent<Button>();
        mVerticalRightButton.onClick.AddListener(() => VerticalNext());

        mSelectedText = mVerticalBulleRT.GetComponentInChildren<Text>();
        // The pager icon is the first RawImage found under Vertical, in hierarchy order.
        mSelectedIcon = mVerticalRT.GetComponentInChildren<RawImage>();

        mRT = GetComponent<RectTransform>();

        mRadialRT.gameObject.SetActive(false);
        mVerticalRT.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts both close animations and clears mRefGo. Clearing it stops Update from following the
    /// marker and lets SetData accept the same marker again. CurrentNodes is the very list passed
    /// to SetData, not a copy, so Clear empties the caller's list too.
    /// </summary>
    public void Close()
    {
        CloseRadial();
        CloseVertical();
        mRefGo = null;
        CurrentNodes.Clear();
    }

    /// <summary>
    /// Projects the marker's world position through the app's camera manager and converts it to the
    /// parent rect's local space. The null camera is the form used for an overlay canvas. The menu
    /// then sits 30 units above that point.
    /// </summary>
    void Update()
    {
        if (mRefGo != null && mRT != null)
        {
            Vector2 worldVector = BaseApplication.GetInstance().CameraMgr.WorldToScreenPoint(mRefGo.transform.position);
            Vector2 baseVector;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, worldVector, null, out baseVector);
            mRT.anchoredPosition3D = baseVector + Vector2.up * 30f;
        }
    }

    #region Data handling

    /// <summary>
    /// Nodes grouped by category. Its key order sets both the ring slot order in SetRadialMenu and
    /// the index that RadialButtonClicked derives.
    /// </summary>
    Dictionary<string, List<DataNode>> mDataByType = new Dictionary<string, List<DataNode>>();

    /// <summary>
    /// Groups nodes by the "poi" string of their world style. With nodes styled A, B, A the result
    /// is A: [1st, 3rd] and B: [2nd], so the ring gets two category buttons plus the close button.
    /// </summary>
    void InitData(List<DataNode> pData)
    {
        CurrentNodes = pData;
        mDataByType.Clear();
        for (int i = 0; i < pData.Count; ++i)
        {
            string category = pData[i].Behaviour.WorldStyle.GetString("poi");
            if (!mDataByType.ContainsKey(category))
            {
                mDataByType.Add(category, new List<DataNode>());
            }
            mDataByType[category].Add(pData[i]);
        }
    }

    /// <summary>
    /// Tapping the same marker again is ignored. Otherwise the old ring is destroyed at once, not
    /// animated, so its buttons cannot overlap the new ones, and a running open or close animation
    /// is stopped, so it cannot hide the new ring or destroy its buttons.
    /// </summary>
    public void SetData(List<DataNode> pData, GameObject pPOIRef)
    {
        if(mRefGo == pPOIRef)
        {
            return;
        }

        StopAllCoroutines();
        BrutalCloseRadial();
        CloseVertical();
        // Here the menu is placed right on the marker; the next Update lifts it 30 units above.
        mRefGo = pPOIRef;
        Vector2 worldVector = BaseApplication.GetInstance().CameraMgr.WorldToScreenPoint(mRefGo.transform.position); 
        Vector2 baseVector;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, worldVector, null, out baseVector);
        mRT.anchoredPosition3D = baseVector;
        InitData(pData);
        // Buttons must exist before OpenRadial, whose coroutine returns at once while
        // mRadialButtons is null.
        SetRadialMenu();
        OpenRadial();
    }

    /// <summary>
    /// Lays out one button per category plus a close button on 45 degree slots: the first eight at
    /// radius 97, later ones on a larger outer ring. mRadialDelta shifts the fan so partial fans
    /// are centred on the top. With 3 buttons, 3 mod 8 gives a delta of -45 degrees, so buttons sit
    /// at -45, -90 and -135 degrees: upper left, top, upper right. Counts of 1, 5 and multiples of
    /// 8 keep delta at 0, so a lone close button sits on the left.
    /// </summary>
    private void SetRadialMenu()
    {
        // The second ring graphic shows only with more than eight buttons, that is, when the outer
        // ring is used.
        mCircle2.SetActive(mDataByType.Count + 1 > 8);
        float firstAngle = -45*Mathf.Deg2Rad;
        mRadialDelta = 0;
        switch ((mDataByType.Count + 1) % 8)
        {
            case 2:
                mRadialDelta = -45 * 1.5f;
                break;
            case 3:
                mRadialDelta = -45 * 1;
                break;
            case 4:
                mRadialDelta = -45 * 0.5f;
                break;
            case 6:
                mRadialDelta = 45 * 0.5f;
                break;
            case 7:
                mRadialDelta = 45 * 1f;
                break;
        }
        mRadialDelta = mRadialDelta * Mathf.Deg2Rad;
        Vector2 translation = new Vector2(-97f, 0f);
        int slot = 0;
        // One extra entry holds the close button, which is always last.
        mRadialButtons = new RectTransform[mDataByType.Count+1];

        foreach (KeyValuePair<string, List<DataNode>> kv in mDataByType)
        {
            // Slots from 8 on use the outer ring at radius 174. Angles wrap there, so slot 8
            // points the same way as slot 0.
            if (slot >= 8)
            {
                translation = new Vector2(-174f, 0f);
            }

            // Angles run negative in 45 degree steps, so slot sits at -45*slot degrees plus the
            // centring offset.
            float angle = firstAngle * slot + mRadialDelta;
            // The icon gets the opposite angle, so it stays upright once the button is rotated.
            RectTransform btnRT = CreateRadialButton(kv.Key, kv.Value[0].Behaviour.WorldStyle.GetTexture2D("poi",true), kv.Value[0].Behaviour.WorldStyle.GetColor("color", true), -angle * Mathf.Rad2Deg, slot);

            // Rotates the radius vector by angle. At -90 degrees, (-97, 0) becomes (0, 97),
            // straight up.
            float x2 = translation.x * Mathf.Cos(angle) - translation.y * Mathf.Sin(angle);
            float y2 = translation.x * Mathf.Sin(angle) + translation.y * Mathf.Cos(angle);
            btnRT.anchoredPosition3D = new Vector3(x2, y2, 0);
            if (slot < 8)
            {
                btnRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 82);
                btnRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 104);
            }
            else {
                btnRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 86);
                btnRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 164);
            }
            // The button turns to its own angle. The sizes above match the targets the open
            // animation grows to.
            btnRT.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
            mRadialButtons[slot] = btnRT;
            slot += 1;
        }
        // The close button takes the next slot, at radius 177 instead of 174 when it lands on the
        // outer ring.
        if (slot >= 8)
        {
            translation = new Vector2(-177f, 0f);
        }
        float closeAngle = firstAngle * slot + mRadialDelta;
        RectTransform btnCloseRT = CreateRadialButton("Fermer", Resources.Load<Texture2D>("SuperPOI_Close"), Color.white, -closeAngle * Mathf.Rad2Deg, slot, true);

        float xClose = translation.x * Mathf.Cos(closeAngle) - translation.y * Mathf.Sin(closeAngle);
        float yClose = translation.x * Mathf.Sin(closeAngle) + translation.y * Mathf.Cos(closeAngle);
        btnCloseRT.anchoredPosition3D = new Vector3(xClose, yClose, 0);
        if (slot < 8)
        {
            btnCloseRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 82);
            btnCloseRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 104);
        }
        else
        {
            btnCloseRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 86);
            btnCloseRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 164);
        }
        btnCloseRT.transform.eulerAngles = new Vector3(0, 0, closeAngle * Mathf.Rad2Deg);
        mRadialButtons[slot] = btnCloseRT;
    }

    /// <summary>
    /// Builds a button on layer 5, Unity's UI layer, under the ring. Its background is an Image
    /// tinted with pColor; its icon is a stretched RawImage child, inset by offsets set by ring and
    /// by the close flag. Clicks report pName, so the close button, whose name is no category key,
    /// takes the closing path in RadialButtonClicked. Returns the background's RectTransform, which
    /// is the button's own.
    /// </summary>
    RectTransform CreateRadialButton(string pName, Texture pTexture, Color pColor, float pAngle, int pIndex, bool pClose = false)
    {
        GameObject btnGo = new GameObject("Button_" + pName);
        btnGo.layer = 5;
        btnGo.transform.parent = mRadialRT;
        Button button = btnGo.AddComponent<Button>();
        button.onClick.AddListener(() => RadialButtonClicked(pName));
        Image background = btnGo.AddComponent<Image>();
        if (pIndex < 8)
        {
            background.sprite = Resources.Load<Sprite>("SuperPOI_Button_BgPOI");
        }
        else
        {
            background.sprite = Resources.Load<Sprite>("SuperPOI_Button_BgPOI_2");
        }
        background.color = pColor;

        GameObject iconGo = new GameObject();
        iconGo.layer = 5;
        iconGo.transform.parent = btnGo.transform;
        RawImage rawImg = iconGo.AddComponent<RawImage>();
        rawImg.texture = pTexture;
        RectTransform iconRT = rawImg.rectTransform;
        Vector2 pivot = new Vector2(0.5f, 0.5f);
        iconRT.pivot = pivot;
        iconRT.anchorMin = Vector2.zero;
        iconRT.anchorMax = Vector2.one;

        if (pIndex < 8)
        {
            iconRT.offsetMin = new Vector2(11, 17);
            iconRT.offsetMax = new Vector2(-21, -27);
            if (pClose)
            {
                iconRT.offsetMin = new Vector2(16+7.5f, 23 + 16.5f);
                iconRT.offsetMax = new Vector2(-26-7.5f, -23 - 16.5f);
            }
        }
        else
        {
            iconRT.offsetMin = new Vector2(13, 57);
            iconRT.offsetMax = new Vector2(-23, -57);
            if (pClose)
            {
                iconRT.offsetMin = new Vector2(17+8.5f, 46 + 22.5f);
                iconRT.offsetMax = new Vector2(-27-8.5f, -47 - 22.5f);
            }
        }
        iconRT.anchoredPosition3D = new Vector3(-5, 0, 0);
        // Counter-rotates the icon against the parent button's rotation.
        iconRT.localEulerAngles = new Vector3(0, 0, pAngle);
        return background.rectTransform;
    }


    /// <summary>
    /// Fills the pager with the category's nodes and shows the first one. Left starts disabled;
    /// Right is disabled only when there is a single node.
    /// </summary>
    void SetVerticalMenu(string pSelectedCategory)
    {
        mVerticalData = mDataByType[pSelectedCategory].ToArray();
        mVerticalLeftButton.interactable = false;
        mVerticalRightButton.interactable = mVerticalData.Length != 1;
        mSelectedIndex = 0;
        SetVerticalInfo();
        StartCoroutine(ShowHideVertical(true));
    }

    /// <summary>
    /// Shows the current node's icon and a 1-based counter, for example "Fiche\n2/5" for index 1 of
    /// 5. It then navigates the menu manager to that node, so every page change also navigates.
    /// </summary>
    void SetVerticalInfo()
    {
        mSelectedIcon.texture = mVerticalData[mSelectedIndex].Behaviour.WorldStyle.GetTexture2D("poi",true);
        mSelectedText.text = string.Format("Fiche\n{0}/{1}",mSelectedIndex+1, mVerticalData.Length);
        BaseApplication.GetInstance().MenuMgr.NavigateTo(mVerticalData[mSelectedIndex].MapObject.Data);
    }

    /// <summary>
    /// Steps forward, clamping at the last node rather than wrapping. With 3 nodes at index 2, the
    /// index goes to 3 and back to 2. Button states are recomputed so Right greys out on the last
    /// node.
    /// </summary>
    void VerticalNext()
    {
        if (mVerticalData.Length == 1)
        {
            return;
        }

        mSelectedIndex++;
        if (mSelectedIndex >= mVerticalData.Length)
        {
            mSelectedIndex -= 1;
        }
        mVerticalLeftButton.interactable = mSelectedIndex != 0;
        mVerticalRightButton.interactable = !(mSelectedIndex == mVerticalData.Length-1);
        SetVerticalInfo();
    }
    /// <summary>
    /// Mirror of VerticalNext, clamping at index 0.
    /// </summary>
    void VerticalPrevious()
    {
        if (mVerticalData.Length == 1)
        {
            return;
        }

        mSelectedIndex--;
        if (mSelectedIndex < 0)
        {
            mSelectedIndex += 1;
        }
        mVerticalLeftButton.interactable = mSelectedIndex != 0;
        mVerticalRightButton.interactable = !(mSelectedIndex == mVerticalData.Length - 1);
        SetVerticalInfo();
    }

    /// <summary>
    /// Stops any running ring or pager animation first. A name that is no category key, as with the
    /// close button, hides everything and clears mRefGo.
    /// </summary>
    void RadialButtonClicked(string pName)
    {
        StopAllCoroutines();
        if (!mDataByType.ContainsKey(pName))
        {
            mRefGo = null;
            CloseRadial();
            CloseVertical();
            return;
        }
        // The dictionary is unchanged since SetRadialMenu enumerated it, so this index is the
        // clicked button's slot.
        mRadialSelected = mDataByType.Keys.ToList().IndexOf(pName);
        SetVerticalMenu(pName);
        // The target angle is minus the button's angle in degrees. With 2 categories (delta -45)
        // and slot 1, the button sits at -90 and the pager gets 90, which ShowHideVertical negates
        // back to -90.
        OpenVertical(mRadialSelected * 45 - mRadialDelta * Mathf.Rad2Deg);
    }
    #endregion

    #region Menu Element

    /// <summary>
    /// The marker the menu follows; null while closed.
    /// </summary>
    GameObject mRefGo;
    UnityEngine.UI.RawImage mSelectedIcon;
    UnityEngine.UI.Text mSelectedText;
    int mSelectedIndex;
    GameObject mCircle2;
    DataNode[] mVerticalData;
    /// <summary>
    /// Fan offset in radians from SetRadialMenu, reused to aim the pager.
    /// </summary>
    float mRadialDelta;
    int mRadialSelected;

    void CloseRadial()
    {
        StartCoroutine(ShowHideRadial(false));
    }

    /// <summary>
    /// Hides the ring and destroys its buttons in the same frame, with no animation.
    /// </summary>
    void BrutalCloseRadial()
    {
        mRadialRT.gameObject.SetActive(false);
        if (mRadialButtons != null)
        {
            for (int i = 0; i < mRadialButtons.Length; i++)
            {
                if (mRadialButtons[i] != null)
                {
                    Destroy(mRadialButtons[i].gameObject);
                }
            }
        }
    }

    void OpenRadial()
    {
        StartCoroutine(ShowHideRadial(true));
    }

    /// <summary>
    /// To show, activates the ring, sets each button to zero size and adds a size animation back to
    /// its ring's full size. To hide, sizes every button toward zero, then deactivates the ring and
    /// destroys the buttons. Returns at once when no ring has been built.
    /// </summary>
    IEnumerator ShowHideRadial(bool show)
    {
        if(mRadialButtons == null)
        {
            yield break;
        }
        UIAnim_Group group = new UIAnim_Group();
        if (show)
        {
            mRadialRT.gameObject.SetActive(true);
            for (int i = 0; i < mRadialButtons.Length; i++)
            {
                mRadialButtons[i].sizeDelta = Vector2.zero;
                if (i < 8)
                {
                    group.AddAnimation(new UIAnim_ChangeSize(0.15f, mRadialButtons[i], new Vector2(82, 104), InterpolationType.Lerp, i * 0.1f));
                }
                else {
                    group.AddAnimation(new UIAnim_ChangeSize(0.15f, mRadialButtons[i], new Vector2(86, 164), InterpolationType.Lerp, i * 0.1f));

                }
            }
        }
        else
        {
            for (int i = 0; i < mRadialButtons.Length; i++)
            {
                group.AddAnimation(new UIAnim_ChangeSize(0.15f, mRadialButtons[i], Vector2.zero, InterpolationType.Lerp, 0));
            }
        }
        // Waits for the whole group before toggling the ring, so buttons are destroyed only after
        // they have shrunk.
        yield return StartCoroutine(group.DoAnimation());
        mRadialRT.gameObject.SetActive(show);
        if (!show)
        {
            for (int i = 0; i < mRadialButtons.Length; i++)
            {
                if (mRadialButtons[i] != null)
                {
                    Destroy(mRadialButtons[i].gameObject);
                }
            }
        }
    }

    void CloseVertical()
    {
        StartCoroutine(ShowHideVertical(false));
    }

    void OpenVertical(float pTargetAngle)
    {
        StartCoroutine(ShowHideVertical(true, pTargetAngle));
    }

    /// <summary>
    /// After one frame, a first open snaps the pager to the target angle, while an already open
    /// pager animates there. The pager turns by -pTargetAngle and the bubble by +pTargetAngle, so
    /// the bubble's content stays upright. The bubble sits at x -207.5 for inner-ring buttons and
    /// -283.5 for outer ones, with the selector 50 units to its right. Closing shrinks both to
    /// zero.
    /// </summary>
    IEnumerator ShowHideVertical(bool show, float pTargetAngle = 0)
    {
        // Whether the pager was open is read at the call, so the second of the two calls made in
        // the same frame by RadialButtonClicked snaps as the first does on a first open.
        bool lWasOpen = mVerticalRT.gameObject.activeSelf;
        yield return null;
        UIAnim_Group group = new UIAnim_Group();
        if (show)
        {
            if (!lWasOpen)
            {
                mVerticalRT.gameObject.SetActive(true);
                mVerticalBulleRT.sizeDelta = new Vector2(100, 100);
                mVerticalSelectorRT.sizeDelta = new Vector2(100, 100);
                mVerticalRT.localEulerAngles = new Vector3(0, 0, -pTargetAngle);
                mVerticalBulleRT.localEulerAngles = new Vector3(0, 0, pTargetAngle);
                if (mRadialSelected < 8)
                {
                    mVerticalBulleRT.localPosition = new Vector3(-140-41 - 26.5f, 0, 0);
                    mVerticalSelectorRT.localPosition = new Vector3(-140 - 41 - 26.5f + 50f, 0, 0);
                }
                else
                {
                    mVerticalBulleRT.localPosition = new Vector3(-283.5f, 0, 0);
                    mVerticalSelectorRT.localPosition = new Vector3(-283.5f + 50f, 0, 0);
                }
            }
            else
            {
                mVerticalBulleRT.sizeDelta = new Vector2(100, 100);
                mVerticalSelectorRT.sizeDelta = new Vector2(100, 100);
                group.AddAnimation(new UIAnim_Rotation(0.2f, mVerticalRT, new Vector3(0, 0, -pTargetAngle), InterpolationType.Lerp, 0));
                group.AddAnimation(new UIAnim_Rotation(0.2f, mVerticalBulleRT, new Vector3(0, 0, pTargetAngle), InterpolationType.Lerp, 0));
                if (mRadialSelected < 8)
                {
                    group.AddAnimation(new UIAnim_GoToPosition(0.2f, mVerticalBulleRT, new Vector3(-140 - 41-26.5f, 0, 0), InterpolationType.Lerp, 0));
                    group.AddAnimation(new UIAnim_GoToPosition(0.2f, mVerticalSelectorRT, new Vector3(-140 - 41 - 26.5f + 50f, 0, 0), InterpolationType.Lerp, 0));
                }
                else
                {
                    group.AddAnimation(new UIAnim_GoToPosition(0.2f, mVerticalBulleRT, new Vector3(-283.5f, 0, 0), InterpolationType.Lerp, 0));
                    group.AddAnimation(new UIAnim_GoToPosition(0.2f, mVerticalSelectorRT, new Vector3(-283.5f + 50f, 0, 0), InterpolationType.Lerp, 0));
                }
            }
        }
        else
        {
            mVerticalBulleRT.sizeDelta = new Vector2(100, 100);
            mVerticalSelectorRT.sizeDelta = new Vector2(100, 100);
            group.AddAnimation(new UIAnim_ChangeSize(0.1f, mVerticalBulleRT, Vector2.zero, InterpolationType.Lerp, 0));
            group.AddAnimation(new UIAnim_ChangeSize(0.05f, mVerticalSelectorRT, Vector2.zero, InterpolationType.Lerp, 0));
        }
        yield return StartCoroutine(group.DoAnimation());
        // Applied only after the group finishes, for opening as well as closing.
        mVerticalRT.gameObject.SetActive(show);
    }

    #endregion

    /// <summary>
    /// The node list last passed to SetData, held by reference; the module checks navigation
    /// targets against it.
    /// </summary>
    public List<DataNode> CurrentNodes { get; private set; }
    RectTransform mRadialRT;
    RectTransform mVerticalRT;
    RectTransform mVerticalBulleRT;
    RectTransform mVerticalSelectorRT;
    RectTransform mRT;
    /// <summary>
    /// Ring buttons by slot, with the close button last. After a close the entries refer to
    /// destroyed objects, but the array itself is kept.
    /// </summary>
    RectTransform[] mRadialButtons;

    Button mVerticalLeftButton;
    Button mVerticalRightButton;

    public Font font;
}
