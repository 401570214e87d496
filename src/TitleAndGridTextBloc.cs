/*
 * Shows a title above a grid of bulleted lines. SetInfos finds the Title and Grid children, sets
 * the title, then adds one text object per string in list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TitleAndGridTextBloc : MonoBehaviour
{
    private const string cTitleAndTextBlocPrefab = "TitleAndTextBloc";
    private Text mTitle;
    private Transform mGrid;

    public static TitleAndGridTextBloc Create()
    {
        return Utils.CreateObjectWithComponent<TitleAndGridTextBloc>(cTitleAndTextBlocPrefab);
    }

    private void FindAndLinkObjects()
    {
        mTitle = transform.Find("Title").GetComponent<Text>();
        mGrid = transform.Find("Grid");
    }

    public void SetInfos(string pTitle, List<string> pTexts)
    {
        FindAndLinkObjects();
        mTitle.text = pTitle;
        for(int i = 0; i < pTexts.Count; i++)
            CreateText(pTexts[i]);
    }

    /// <summary>
    /// CreateText is public but writes into mGrid, so SetInfos must have run first. Lines are
    /// appended and never cleared. Each is a 14pt grey Roboto-Light text.
    /// </summary>
    public void CreateText(string pText)
    {
        GameObject line = new GameObject("Text");
        line.transform.SetParent(mGrid);
        Text txt = line.AddComponent<Text>();
        txt.text = "● " + pText;
        txt.fontSize = 14;
        txt.color = new Color(100f / 255f, 107f / 255f, 116f / 255f);
        txt.font = Resources.Load<Font>("Fonts/Roboto-Light"); 
    }
}
