/*
 * Switches between two tabs: a click builds a season-dependent url, navigates the shared
 * MenuManager, and swaps which button shows the selected colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabControl : MonoBehaviour
{
    public Button pratButton;
    public Button sejButton;

    private Color mSelectedTxt;
    private Color mSelectedBg;
    private Color mUnselectedTxt;
    private Color mUnselectedBg;

    void Awake()
    {
        pratButton.onClick.AddListener(() => OnTabClick("pratiquer"));
        sejButton.onClick.AddListener(() => OnTabClick("sejourner"));

        // Colors are taken from the buttons' look at Awake, treating sejButton as unselected and
        // pratButton as selected.
        mUnselectedBg = sejButton.image.color;
        mUnselectedTxt = sejButton.GetComponentInChildren<Text>().color;

        mSelectedBg = pratButton.image.color;
        mSelectedTxt = pratButton.GetComponentInChildren<Text>().color;
    }

    void OnTabClick(string pMenu)
    {
        // For example, "pratiquer" in summer gives "tabClic/ete/pratiquer_ete/"; a season other
        // than SUMMER or WINTER leaves the url as plain "tabClic".
        string lUrl = "";
        switch (Season.saison)
        {
            case SeasonEnum.SUMMER:
                lUrl = "/ete/" + pMenu + "_ete/";
                break;
            case SeasonEnum.WINTER:
                lUrl = "/hiver/" + pMenu + "_hiver/";
                break;
        }
        lUrl = "tabClic" + lUrl;
        BaseApplication.GetInstance().MenuMgr.NavigateTo(lUrl);
        // Any menu name containing "pratiquer" marks the pratiquer button as selected; otherwise
        // the sejourner button is selected.
        UpdateStyle(pMenu.Contains("pratiquer"));
    }

    public void UpdateStyle(bool pPratiquerSelected)
    {
        if(pPratiquerSelected)
        {
            sejButton.image.color = mUnselectedBg;
            sejButton.GetComponentInChildren<Text>().color = mUnselectedTxt;

            pratButton.image.color = mSelectedBg;
            pratButton.GetComponentInChildren<Text>().color = mSelectedTxt;
        }
        else
        {
            sejButton.image.color = mSelectedBg;
            sejButton.GetComponentInChildren<Text>().color = mSelectedTxt;

            pratButton.image.color = mUnselectedBg;
            pratButton.GetComponentInChildren<Text>().color = mUnselectedTxt;
        }
    }
}
