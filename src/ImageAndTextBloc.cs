/*
 * Sets a prefab's Image sprite and tint and its Text caption. The children are looked up on every
 * call.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageAndTextBloc : MonoBehaviour
{
    private const string cImageAndTextBlocPrefab = "ImageAndTextBloc";
    private Image mImg;
    private Text mTxt;

    public static ImageAndTextBloc Create()
    {
        return Utils.CreateObjectWithComponent<ImageAndTextBloc>(cImageAndTextBlocPrefab);
    }

    private void FindAndLinkObjects()
    {
        mImg = transform.Find("Image").GetComponent<Image>();
        mTxt = transform.Find("Text").GetComponent<Text>();
    }

    public void SetInfos(Sprite pSprite, string pText)
    {
        // White leaves the sprite's own colours untouched, so this overload shows the sprite as
        // drawn.
        SetInfos(pSprite, pText, Color.white);
    }

    public void SetInfos(Sprite pSprite, string pText, Color pColor)
    {
        FindAndLinkObjects();
        mImg.sprite = pSprite;
        mTxt.text = pText;
            mImg.color = pColor;
    }
    
}
