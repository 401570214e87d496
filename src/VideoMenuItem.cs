using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Entry that plays a video into a RawImage through its own render texture.
/// </summary>
public class VideoMenuItem : MonoBehaviour, IMenu
{
    public DataNode CurrentData { get; set; }
    public string Url { get; set; }
    public RectTransform RectTr { get; set; }
    private RawImage img;
    private VideoPlayer player;
    private RenderTexture mTexture;

    public void Init(DataNode pData, Transform pParent) {
        CurrentData = pData;
        RectTr = GetComponent<RectTransform>();

        img = GetComponentInChildren<RawImage>();
        player = GetComponentInChildren<VideoPlayer>();

        // The content must hold "video"; MediaManager turns it into the player's address.
        player.url = MediaManager.GetInstance().GetVideo(CurrentData.ContentNode["video"].Value);

        // A 500x282 render texture with a 24-bit depth buffer is created for each entry at its
        // first Init, kept when a pooled entry is initialised again, and destroyed with the entry.
        if (mTexture == null)
            mTexture = new RenderTexture(500,282,24); 
        player.targetTexture = mTexture;

        img.texture = mTexture;

        Url = pData.Url;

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

    void OnDestroy() {
        if (mTexture != null)
            Destroy(mTexture);
    }
}
