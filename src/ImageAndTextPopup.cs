/*
 * Builds a full-screen popup over the main canvas from one data node. The node's name fills the
 * title, its "description" content fills the body, and the first entry of its "images" list, if
 * there is one, supplies the picture. Init styles each part from the behaviour's main style and
 * collapses the background box to zero size. OnOpen then grows the box back to its target size
 * over openDuration. Clicking the hidden close button, or running OnClose, destroys the whole
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Affiche une popup ayant une image et du text
/// 
/// </summary>
public class ImageAndTextPopup : MonoBehaviour,IMenu
{
    const float openDuration = 0.3f;

    public RectTransform RectTr { get; set; }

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

    public void Deselect(DataNode pNode)
    { }

    public void Init(DataNode pDesc,Transform pParent)
    {
        RectTr = GetComponent<RectTransform>();
        RectTr.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
        RectTr.offsetMax = RectTr.offsetMin = Vector3.zero;

        CurrentData = pDesc;
        Style lWholeStyle = CurrentData.Behaviour.MainStyle;

        mPopup = transform.Find("Background").GetComponent<RectTransform>();


        // The target size starts at 900 by 600, and each dimension is replaced only when the style
        // defines it, so a style with only "width" keeps the height of 600.
        if(lWholeStyle.InfoExist("width"))
        {
            size.x = lWholeStyle.GetFloat("width",true);
        }
        if(lWholeStyle.InfoExist("height"))
        {
            size.y = lWholeStyle.GetFloat("height",true);
        }


        ContentStyle.ApplyOnBox(lWholeStyle, ref mPopup);

        Text lTextTitle = transform.Find("Background/TitleBg/Title").GetComponent<Text>();
        lTextTitle.text = CurrentData.Name;
        Image lImageTitle = transform.Find("Background/TitleBg").GetComponent<Image>();
        ContentStyle.ApplyOnImg(lWholeStyle, ref lImageTitle,true);
        ContentStyle.ApplyOnText(lWholeStyle, ref lTextTitle,true);


        Text lTextDescription = transform.Find("Background/DescriptionWrapper/Text").GetComponent<Text>();
        lTextDescription.text = CurrentData.ContentNode["description"].Value;
        Image lImageTextWrapping = transform.Find("Background/DescriptionWrapper").GetComponent<Image>();
        ContentStyle.ApplyOnImg(lWholeStyle, ref lImageTextWrapping,false);
        ContentStyle.ApplyOnText(lWholeStyle, ref lTextDescription,false);

        // Only the first image is shown; with an empty list the prefab's own sprite stays.
        if (CurrentData.ContentNode["images"].Count>0)
        {
            transform.Find("Background/Image").GetComponent<Image>().sprite = MediaManager.GetInstance().GetSprite(CurrentData.ContentNode["images"][0]);
        }
 
        transform.Find("HiddenCloseButton").GetComponent<Button>().onClick.AddListener(()=>
        {
            Destroy(gameObject);
        });
  
        // Collapsing the box to zero here is what lets OnOpen grow it from nothing; until OnOpen
        // runs, the background stays at zero size.
        mPopup.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0f);
        mPopup.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);
    }

    public IEnumerator OnOpen()
    {
        float lStartTime = Time.time;

        float lTime = 0f;
        while(lTime < 1f )
        {
            // lTime is the elapsed fraction of openDuration, so 0.15 s after the start gives 0.5;
            // the loop ends on the first frame where it reaches 1.
            lTime = (Time.time - lStartTime) / openDuration;
            mPopup.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathfx.Hermite(0f,size.x,lTime));
            mPopup.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathfx.Hermite(0f, size.y, lTime));
            yield return null;
        }

        // The last frame's fraction is usually past 1, so the exact target size is set once the
        // loop ends.
        mPopup.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
        mPopup.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
    }

    public IEnumerator OnClose()
    {
        Destroy(gameObject);
        yield return null;
    }

    public void Select(DataNode pNode)
    {}


    RectTransform mPopup;
    Vector2 size = new Vector2(900,600);
}
