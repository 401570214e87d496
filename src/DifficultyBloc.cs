/*
 * Shows a titled rating as a row of icons. SetInfos finds the Items and Text children, sets the
 * title, then adds pMaxValue images with the filled ones first.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultyBloc : MonoBehaviour
{
    private const string cDifficultyBlocPrefab = "DifficultyBloc";
    private RectTransform mItemsParent;
    private Text mText;

    public static DifficultyBloc Create()
    {
        return Utils.CreateObjectWithComponent<DifficultyBloc>(cDifficultyBlocPrefab);
    }

    private void FindAndLinkObjects()
    {
        mItemsParent = transform.Find("Items").GetComponent<RectTransform>();
        mText = transform.Find("Text").GetComponent<Text>();
    }

    public void SetInfos(string pTitle, Sprite pOne, Sprite pZero, int pValue, int pMaxValue = 4)
    {
        FindAndLinkObjects();
        mText.text = pTitle;

        // With pValue 2 and the default maximum of 4, the row is one, one, zero, zero. A pValue at
        // or above the maximum fills every slot. New icons are appended and existing children are
        // not removed.
        for(int i=0; i< pMaxValue; i++)
        {
            CreateNoteItem(i < pValue ? pOne : pZero);
        }
    }

    private void CreateNoteItem(Sprite pSprite)
    {
        GameObject note = new GameObject("Note");
        Image img = note.AddComponent<Image>();
        img.sprite = pSprite;
        note.transform.SetParent(mItemsParent);
    }
}
