/*
 * Fills a prefab's Title and Text children with two strings. Create instantiates it, and SetInfos
 * looks the children up on each call, so no prior setup is needed.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleAndTextBloc : MonoBehaviour
{
    private const string cTitleAndTextBlocPrefab = "TitleAndTextBloc";
    private Text mTitle;
    private Text mTxt;

    public static TitleAndTextBloc Create()
    {
        return Utils.CreateObjectWithComponent<TitleAndTextBloc>(cTitleAndTextBlocPrefab);
    }

    private void FindAndLinkObjects()
    {
        mTitle = transform.Find("Title").GetComponent<Text>();
        mTxt = transform.Find("Text").GetComponent<Text>();
    }

    public void SetInfos(string pTitle, string pText)
    {
        FindAndLinkObjects();
        mTitle.text = pTitle;
        mTxt.text = pText;
    }
    
}
