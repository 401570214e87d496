/*
 * Shows a sheet's images, then its videos, one at a time. SetItems drops null entries, creates the
 * video player's render texture on its first call only, and shows item 0. The buttons call Show,
 * which wraps the index round and chooses the image or the video by whether the index falls past
 * the image count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Gallery of a sheet: shows one item at a time, the images first, then the videos (played by
// Video); Previous and Next cycle round. Missing (null) items are skipped.
public class ImageViewer : MonoBehaviour
{
    public RawImage Image;
    public Button Previous;
    public Button Next;
    public UIVideoPlayer Video;

    private List<Texture2D> mImages = new List<Texture2D>();
    private List<string> mVideos = new List<string>();
    private int mIndex;

    private void Start()
    {
        Previous.onClick.AddListener(() => Show(mIndex - 1));
        Next.onClick.AddListener(() => Show(mIndex + 1));
    }

    public void SetItems(List<Texture2D> pImages, List<string> pVideos)
    {
        mImages = pImages.FindAll(t => t != null);
        mVideos = pVideos.FindAll(v => v != null);
        if (Video.Player == null)
        {
            Video.Init();
        }
        Show(0);
    }

    private void Show(int pIndex)
    {
        int lCount = mImages.Count + mVideos.Count;
        // With fewer than two items the arrows hide; with none, Show returns here and leaves what
        // was shown before.
        Previous.gameObject.SetActive(lCount > 1);
        Next.gameObject.SetActive(lCount > 1);
        if (lCount == 0)
        {
            return;
        }
        // Wraps by one step either way: with 3 items, -1 gives (-1 + 3) % 3 = 2.
        mIndex = (pIndex + lCount) % lCount;
        bool lIsVideo = mIndex >= mImages.Count;
        Image.gameObject.SetActive(!lIsVideo);
        Video.gameObject.SetActive(lIsVideo);
        if (lIsVideo)
        {
            // Videos follow the images: with 2 images, index 3 plays mVideos[1].
            Video.SetVideo(mVideos[mIndex - mImages.Count]);
            Video.PlayPause(false);
        }
        else
        {
            Image.texture = mImages[mIndex];
        }
    }
}
