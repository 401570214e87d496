/*
 * Shows a webcam panorama as a popup that attaches to the main canvas. It downloads the image at
 * the node's content "url" and sizes it to the popup height by its aspect ratio. The flag
 * mIsLoading blocks new loads and size switches while a download runs, and mIsSwitching blocks
 * overlapping switches between windowed 1024x576 and fullscreen 1920x1080. Clicking the popup
 * closes it: coroutines stop, the downloaded sprite and texture are destroyed, and the layout is
 * reset to windowed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
public class WebcamPopup : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }

    public Image PanoImg;
    private bool mIsFullScreen = false;
    private RectTransform mBackground;

    private bool mIsLoading = false;
    private bool mIsSwitching = false;
    /// <summary>
    /// This is the width-to-height ratio of the last loaded image. The panorama width is the
    /// display height times this ratio, so a 2000x500 image gives 4, which is 2304 wide in the
    /// window.
    /// </summary>
    float mCurrentRatio = 1;

    /// <summary>
    /// Initilaisation du menu : besoin d'avoir d'instancie le current data
    /// </summary>
    /// <param name="pDesc"></param>
    public void Init(DataNode pDesc, Transform pParent) {
        CurrentData = pDesc;
        RectTr = GetComponent<RectTransform>();
        // Zero offsets make the popup match its anchors inside the main canvas.
        RectTr.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
        RectTr.offsetMin = Vector3.zero;
        RectTr.offsetMax = Vector3.zero;
        PanoImg.enabled = false;

        // The background is taken as the third child, so the prefab's child order matters.
        mBackground = transform.GetChild(2) as RectTransform;

        GetComponent<Button>().onClick.AddListener(() =>
            {
                Close();
        });

        SetPano(CurrentData.Name, CurrentData.ContentNode["url"].Value);
    }

    public void SetPano(string pName, string pFilePath)
    {
        // While a load runs, further requests are ignored. The flag is cleared when SettingPano
        // ends or when OnClose runs.
        if (!mIsLoading)
        {
            mIsLoading = true;
            gameObject.SetActive(true);
            GetComponentInChildren<Text>().text = pName;
            mIsFullScreen = false;
            StartCoroutine(SettingPano(pFilePath));
        }
    }

    private IEnumerator SettingPano(string pFilepath)
    {
        // A near-zero duration snaps the layout to windowed size instead of animating it. The snap
        // ends before the image sets the width, which it would otherwise reset with the old ratio.
        yield return StartCoroutine(SwitchSize(0.00001f));
        yield return StartCoroutine(SpriteFromFile_Coroutine(pFilepath, PanoImg));
        PanoImg.enabled = true;
        // The flag is cleared even when the download failed, because the loader then ends through
        // yield break.
        mIsLoading = false;
    }

    public IEnumerator SpriteFromFile_Coroutine(string pFilePath, Image pImage) {
        Debug.Log("load : " + pFilePath);
        UnityWebRequest lRequest = UnityWebRequestTexture.GetTexture(pFilePath);

        yield return lRequest.SendWebRequest();

        // An unreachable webcam or an error status gives no panorama; the load still ends.
        if (lRequest.error != null)
        {
            Debug.Log(lRequest.error);
            lRequest.Dispose();
            yield break;
        }
        Texture2D lTexture = DownloadHandlerTexture.GetContent(lRequest);
        lRequest.Dispose();
        lTexture.filterMode = FilterMode.Trilinear;
        Sprite lNewSprite = Sprite.Create(lTexture,
            new Rect(0.0f, 0.0f, lTexture.width, lTexture.height),
            new Vector2(0.5f, 0.5f));
        lNewSprite.name = Path.GetFileNameWithoutExtension(pFilePath);

        pImage.sprite = lNewSprite;

        mCurrentRatio = (float)lTexture.width / lTexture.height;
        // 576 is the windowed background height, so the image fills it vertically at its own
        // ratio.
        pImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 576 * mCurrentRatio);
    }

    public void Close() {
        // This stops any load running on this behaviour before OnClose frees the sprite.
        StopAllCoroutines();
        StartCoroutine(OnClose());
    }

    public RectTransform RectTr { get; set; }

    public void SwitchFullScreen()
    {
        // A switch is refused during a load or another switch. Only the switch that runs clears
        // mIsSwitching.
        if (mIsSwitching || mIsLoading)
        {
            return;
        }
        mIsSwitching = true;

        mIsFullScreen = !mIsFullScreen;

        StartCoroutine(SwitchSize(0.3f));
    }

    public IEnumerator SwitchSize(float pDuration = 0.00001f)
    {
        UIAnim_Group lGroupAnim = new UIAnim_Group(false, 0f);

        if (mIsFullScreen)
        {
            lGroupAnim.AddAnimation(new UIAnim_GoToPosition(pDuration, mBackground, new Vector3(0, 0, 0), InterpolationType.Lerp, 0f));
            lGroupAnim.AddAnimation(new UIAnim_ChangeSize(pDuration, mBackground, new Vector2(1920, 1080), InterpolationType.Lerp, 0f));

            lGroupAnim.AddAnimation(new UIAnim_ChangeWidth(pDuration, PanoImg.rectTransform, 1080 * mCurrentRatio, InterpolationType.Lerp, 0f));

            // The x offset is rescaled by 1080/576 = 1.875 so the same part of the panorama stays
            // in view; for example, x = -300 becomes -562.5.
            double lPos = (PanoImg.rectTransform.anchoredPosition3D.x / (576 * mCurrentRatio)) * (1080 * mCurrentRatio);
            lGroupAnim.AddAnimation(new UIAnim_GoToPosition(pDuration, PanoImg.rectTransform, new Vector3((float)lPos, 0, 0), InterpolationType.Lerp, 0f));
        }
        else
        {
            // The windowed background sits 200 units right of centre.
            lGroupAnim.AddAnimation(new UIAnim_GoToPosition(pDuration, mBackground, new Vector3(200, 0, 0), InterpolationType.Lerp, 0f));
            lGroupAnim.AddAnimation(new UIAnim_ChangeSize(pDuration, mBackground, new Vector2(1024, 576), InterpolationType.Lerp, 0f));

            lGroupAnim.AddAnimation(new UIAnim_ChangeWidth(pDuration, PanoImg.rectTransform, 576 * mCurrentRatio, InterpolationType.Lerp, 0f));

            double lPos = (PanoImg.rectTransform.anchoredPosition3D.x / (1080 * mCurrentRatio)) * (576 * mCurrentRatio);
            lGroupAnim.AddAnimation(new UIAnim_GoToPosition(pDuration, PanoImg.rectTransform, new Vector3((float)lPos, 0, 0), InterpolationType.Lerp, 0f));
        }
        // The group runs on the shared CoroutineObject, and mIsSwitching is cleared only after the
        // group finishes.
        yield return CoroutineObject.GetInstance().StartCoroutine(lGroupAnim.DoAnimation());
        mIsSwitching = false;
    }

    public bool IsPopup { get { return true; } }

    public IEnumerator OnOpen()
    {
        yield return null;
    }

    public IEnumerator OnClose()
    {
        // The sprite is detached before it is destroyed, with its downloaded texture, so the Image
        // never points at a destroyed object.
        var oldSprite = PanoImg.sprite;
        PanoImg.sprite = null;
        if (oldSprite != null)
        {
            Destroy(oldSprite.texture);
        }
        Destroy(oldSprite);
        PanoImg.enabled = false;
        PanoImg.rectTransform.anchoredPosition3D = Vector3.zero;
        gameObject.SetActive(false);

        mIsLoading = false;
        mIsFullScreen = false;

        // The reset runs on the shared CoroutineObject because this object was just deactivated,
        // and an inactive object cannot start coroutines.
        CoroutineObject.GetInstance().StartCoroutine(SwitchSize(0.00001f));
        yield return null;
    }

    public bool IsSelected { get; set; }

    public void Select(DataNode pNode) { }

    public void Deselect(DataNode pNode) { }
}
