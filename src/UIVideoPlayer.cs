using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

// Plays a video file into the RawImage below it, through the VideoPlayer below it and a render
// texture (as VideoMenuItem does).
public class UIVideoPlayer : MonoBehaviour
{
    public VideoPlayer Player { get; private set; }

    public void Init()
    {
        Player = GetComponentInChildren<VideoPlayer>();
        RenderTexture lTexture = new RenderTexture(1280, 720, 24);
        Player.targetTexture = lTexture;
        GetComponentInChildren<RawImage>().texture = lTexture;
    }

    public void SetVideo(string pPath)
    {
        Player.url = pPath;
    }

    // false plays, true pauses.
    public void PlayPause(bool pPause)
    {
        if (pPause)
        {
            Player.Pause();
        }
        else
        {
            Player.Play();
        }
    }
}
