/*
 * Keeps a summer/winter toggle and its two labels in step with the global season. When the toggle
 * changes, it asks the menu manager to switch season, sets world mode 2 in summer or 3 otherwise,
 * and recolours the labels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SwitchSeason : MonoBehaviour
{
    public Text Ete;
    public Text Hiver;
    private void Awake()
    {
        GetComponent<UIOnOffToggle>().ValueChanged += SwitchSeason_ValueChanged;
        SetText();
    }

    private void SwitchSeason_ValueChanged(object sender, EventArgs e)
    {
        (BaseApplication.GetInstance().MenuMgr as JalrobexMenuManager).SwitchSeason();
        BaseApplication.GetInstance().WorldMng.SetMode(Season.saison == SeasonEnum.SUMMER ? 2 : 3);
        SetText();
    }

    private void SetText()
    {
        // The current season's label is drawn in grey (99, 108, 118) and the other in white.
        if (Season.saison == SeasonEnum.SUMMER)
        {
            Ete.color = new Color(99f / 255f, 108f / 255f, 118f / 255f);
            Hiver.color = Color.white;
        }
        else
        {
            Ete.color = Color.white;
            Hiver.color = new Color(99f / 255f, 108f / 255f, 118f / 255f);
        }
    }
}
