/*
 * Drives a marker panel built from a prefab. SetInfos looks up the background, icon, icon-label
 * and caption children, then assigns sprites, tint and texts.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Create builds the BalisageBloc prefab and returns its BalisageBloc component.
/// </summary>
public class BalisageBloc : MonoBehaviour
{
    private const string cBalisagePrefab = "BalisageBloc";
    private Image mBackgroundImg;
    private Image mIconBalisage;
    private Text mBalisageText;
    private Text mComplete;

    public static BalisageBloc Create()
    {
        return Utils.CreateObjectWithComponent<BalisageBloc>(cBalisagePrefab);
    }

    private void FindAndLinkObjects()
    {
        // These child paths must match the prefab. If one is missing, Find returns null and
        // GetComponent throws.
        mBackgroundImg = transform.Find("Image").GetComponent<Image>();
        mIconBalisage = transform.Find("Image/BalisageIcon").GetComponent<Image>();
        mBalisageText = transform.Find("Image/BalisageIcon/BalisageText").GetComponent<Text>();
        mComplete = transform.Find("CompleteText").GetComponent<Text>();
    }

    public void SetInfos(string pTitle, Sprite pBackgroundBalisage, Sprite pBalisage = null, Color? pColor = null, string TextBalisage = "")
    {
        // Links are looked up on every call, so SetInfos needs no earlier setup step.
        FindAndLinkObjects();
        mBackgroundImg.sprite = pBackgroundBalisage;
        mIconBalisage.sprite = pBalisage;
        // A null pColor resets the tint to white, so a reused panel does not keep an earlier
        // colour.
        if (pColor != null)
        {
            mIconBalisage.color = pColor.Value;
        }
        else
        {
            mIconBalisage.color = Color.white;
        }
        mBalisageText.text = TextBalisage;
        mComplete.text = pTitle;

    }
}
