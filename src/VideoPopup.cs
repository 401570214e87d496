/*
 * Shows a full-screen video popup over the main canvas for one data node, playing the clip that
 * the media manager returns for the node's "video" content. The popup destroys itself when its
 * hidden close button is clicked, or through OnClose once playback reaches the end of the clip.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Video;

/// <summary>
/// Petit lecteur vidéo flottant. QUe demande le peuple ?
/// </summary>
public class VideoPopup : MonoBehaviour, IMenu
{
    public RectTransform RectTr
    {
        get;
        set;
    }

    public DataNode CurrentData
    {
        get;
        set;
    }

    public bool IsPopup { get { return true; } }

    public bool IsSelected
    {
        get;
        set;
    }

    public void Init(DataNode pDesc,Transform pParent)
    {
        RectTr = GetComponent<RectTransform>();
        RectTr.transform.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
        RectTr.offsetMin = Vector2.zero;
        RectTr.offsetMax = Vector2.zero;

        CurrentData = pDesc;

        RectTr.Find("HiddenCloseButton").GetComponent<Button>().onClick.AddListener(()=>
        {
            
            Destroy(gameObject);
        });

        UIVideoPlayer lPlayer = GetComponentInChildren<UIVideoPlayer>();
        lPlayer.Init();
        lPlayer.SetVideo(MediaManager.GetInstance().GetVideo(CurrentData.ContentNode["video"].Value));
        // Reaching the clip's end starts OnClose, which waits one frame before destroying the
        // popup.
        lPlayer.Player.loopPointReached += Player_loopPointReached;
        lPlayer.PlayPause(false);                              
    }

    private void Player_loopPointReached(VideoPlayer source)
    {
        StartCoroutine(OnClose());
    }

    /// <summary>
    /// Opening has no animation; it only waits one frame.
    /// </summary>
    public IEnumerator OnOpen()
    {
        yield return null; 
    }

    public IEnumerator OnClose()
    {
        yield return null;
        try
        {
            Destroy(gameObject);
        }
        catch
        {}
    }
    
    public void Select(DataNode pNode)
    { }

    public void Deselect(DataNode pNode)
    { }
}
