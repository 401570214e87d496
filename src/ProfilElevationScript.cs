/*
 * Draws an elevation profile of a track into a UI chart. Setup must run first: it builds the
 * ShaderChart child, scales it to the screen, styles the curve material and hides the panel.
 * SetProfile starts a coroutine that samples terrain altitudes, converts the track to GPS
 * coordinates, picks rounded axis bounds, feeds normalised points to the chart and renders its
 * texture. GetAltitude reads the altitudes stored by the latest run.
 */
using System.Collections;
using Evlarel;
using UnityEngine;
using UnityEngine.UI;

public class ProfilElevationScript : MonoBehaviour
{
    public int m_Max_X_Divisions = 6;
    public int m_Max_Y_Divisions = 4;

    private ShaderChart m_Chart;
    public Material m_CurveMaterial;
    private Image m_Image;

    public SliderScript sliderScript;
    public SimuButtonScript simuButtons;
    public Button SpeedButton;

    private float[] mAltitudes;

    /// <summary>
    /// Clamps indices to the ends, so with 10 altitudes -3 reads entry 0 and 12 reads entry 9; a
    /// profile must have been set first.
    /// </summary>
    public float GetAltitude(int pIndex)
    {
        pIndex = Mathf.Clamp(pIndex, 0, mAltitudes.Length-1);
        return mAltitudes[pIndex];
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void SetProfile(Vector3[] track)
    {
        // Fewer than two points give no distance axis, so the current profile is left as it is.
        if (track == null || track.Length < 2)
        {
            return;
        }
        // Started on the shared CoroutineObject instance rather than on this component, whose
        // GameObject Hide deactivates.
        CoroutineObject.GetInstance().StartCoroutine(SettingProfile(track));
    }

    IEnumerator SettingProfile(Vector3[] track)
    {
        // The yields spread the terrain sampling, conversion and chart build across frames so the
        // UI does not stall.
        // Kept in a local as well, so a later SetProfile replacing the field does not mix its
        // altitudes into this track's chart.
        float[] lAltitudes = mAltitudes = BaseApplication.GetInstance().WorldMng.GetTerrainAltitudeUnder(track);
        yield return null;

        Vector3[] lGPSCoord = BaseApplication.GetInstance().CoordSystem.WorldToGPS(track);
        yield return null;

        float lDist = 0.0f;

        float lMin = lAltitudes[0];
        float lMax = lAltitudes[0];

        // Both loops index lAltitudes by GPS point index, so the two arrays need one entry per
        // track point; lDist sums segment lengths divided by 1000.
        for (int i = 1; i < lGPSCoord.Length; i++)
        {
            lDist += Vector3.Distance(lGPSCoord[i - 1], lGPSCoord[i]) / 1000f;

            if (lAltitudes[i] > lMax)
            {
                lMax = lAltitudes[i];
            }
            if (lAltitudes[i] < lMin)
            {
                lMin = lAltitudes[i];
            }
        }

        yield return null;

        // Add margins
        float lDeltaMaxMin = (lMax - lMin) * 0.2f; // 20% of deltaAlt on each side of min and max values

        float lAxisMin = Mathf.Max(0, lMin - lDeltaMaxMin);
        float lAxisMax = lMax + lDeltaMaxMin;

        // Both bounds end up as multiples of 50. For example, lMin 123 and lMax 387 give margins
        // of 52.8, and 70.2 rounds to 50 while 439.8 rounds to 400; a bound that rounding leaves
        // inside the data moves out by 50.
        lAxisMin = Mathf.Max(0.0f, Mathf.Floor(lAxisMin / 10f));
        lAxisMin = Mathf.Max(0.0f, Mathf.Floor(lAxisMin / 5f)) * 5f;
        lAxisMin *= 10f;

        if (lAxisMin > lMin)
        {
            lAxisMin = Mathf.Max(0.0f, lAxisMin - 50f);
        }

        lAxisMax = Mathf.Ceil(lAxisMax / 10f);
        lAxisMax = Mathf.Floor(lAxisMax / 5f) * 5f;
        lAxisMax *= 10f;

        if (lAxisMax < lMax)
        {
            lAxisMax += 50;
        }

        // A flat profile leaves a zero span, and zero margins; the axis then falls back to the raw
        // margins and 50 more above, so the division by lAmp is not by zero.
        if (lAxisMax - lAxisMin <= 0)
        {
            lAxisMin = Mathf.Max(0, lMin - lDeltaMaxMin);
            lAxisMax = lMax + lDeltaMaxMin + 50f;
        }
        else if ((lAxisMax - lAxisMin) / 2f % 10 != 0)
        {
            if (lAxisMin + 50f < lMin)
            {
                lAxisMin -= 50.0f;
            }
            else if (lAxisMax - 50 > lMax)
            {
                lAxisMax -= 50.0f;
            }
            else
            {
                lAxisMax += 50.0f;
            }
        }

        if (m_Chart)
        {
            // Points the UI Image at the chart's material, assigning it only when the two differ.
            if (m_Image.material != m_Chart.m_Material)
            {
                m_Image.material = m_Chart.m_Material;
            }

            m_Chart.m_Positions.Clear();

            float lDistAccu = 0.0f;
            float lAmp = lAxisMax - lAxisMin;

            // x is the distance travelled as a fraction of lDist, and y is the altitude as a
            // fraction of the axis span, so an altitude of 200 on a 0–400 axis maps to 0.5.
            m_Chart.m_Positions.Add(new Vector2(0.0f, (lAltitudes[0] - lAxisMin) / lAmp));

            for (int a = 1; a < lGPSCoord.Length; a++)
            {
                lDistAccu += Vector3.Distance(lGPSCoord[a - 1], lGPSCoord[a]) / 1000.0f / lDist;
                m_Chart.m_Positions.Add(new Vector2(lDistAccu, (lAltitudes[a] - lAxisMin) / lAmp));
            }

            m_Chart.SetAmplitud(0.0f, lDist, lAxisMin, lAxisMax, m_Max_X_Divisions, m_Max_Y_Divisions);
            m_Chart.DrawCaptions();
        }

        yield return null;

        if (m_Chart)
        {
            // The texture is built one frame after the positions are set; SetAllDirty then marks
            // the Image for redraw.
            m_Chart.CreateTexture();

            if (m_Image)
            {
                m_Image.SetAllDirty();
            }
        }
    }

    public void Setup()
    {
        // Screen scale relative to a 1920-pixel-wide display, e.g. 0.5 at 960 px.
        float lRes = Screen.width / 1920f;

        Transform lParent = transform.Find("BackgroundSmartChart");
        var lChartGob = new GameObject("ShaderChart");

        var lRectTransform = lChartGob.AddComponent<RectTransform>();
        lRectTransform.SetParent(lParent);
        lRectTransform.anchorMin = Vector2.zero;
        lRectTransform.anchorMax = Vector2.zero;
        lRectTransform.pivot = Vector2.zero;
        // The rect is anchored and pivoted at the bottom-left and placed 90×38 in from the
        // parent's corner at 1240×123; the whole rect is then scaled by lRes.
        lRectTransform.anchoredPosition3D = new Vector3(90.0f, 38.0f, 0.0f);
        lRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1240.0f);
        lRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 123.0f);
        lRectTransform.localScale = Vector3.one * lRes;

        m_Chart = lChartGob.AddComponent<ShaderChart>();
        m_Chart.m_Material = m_CurveMaterial;
        m_Chart.m_LineType = ShaderChart.LineType.Segments;
        m_Chart.m_UseTransparency = true;
        m_Chart.m_XRes = 4096;
        m_Chart.m_YRes = 4096;
        m_Chart.m_TextDeltaX = 0.1f;
        m_Chart.m_TextDeltaY = 0.045f;
        m_Chart.m_RotX = 0.0f;
        m_Chart.m_RenderingZone = lParent.GetComponent<RectTransform>();

        m_Image = lParent.GetComponent<Image>();

        Style lMapStyle = Style.GetStyle("ProfilElevation");
        m_CurveMaterial.SetColor("_CurveColor", lMapStyle.GetColor("profil-line-color", true));
        m_CurveMaterial.SetColor("_BottomColorA", lMapStyle.GetColor("bottomColorA", true));
        m_CurveMaterial.SetColor("_BottomColorB", lMapStyle.GetColor("bottomColorB", true));

        Rect lRect = m_Image.GetPixelAdjustedRect();
        // Passes the inverse pixel width and height in x and y, and the size itself in z and w.
        m_CurveMaterial.SetVector("_ImageTexelSize", new Vector4(1.0f / lRect.width, 1.0f / lRect.height, lRect.width, lRect.height));


        Hide();
    }

    public void UpdateLanguage()
    {
        // Each of the four child paths must exist, since Transform.Find returns null and the
        // following GetComponent call would then throw.
        Transform lChildGO = transform.Find("SimuMenu/Buttons");
        lChildGO.Find("Pause/Text").GetComponent<Text>().text = LanguageManager.GetValue("Profil_Pause");
        lChildGO.Find("Reprendre/Text").GetComponent<Text>().text = LanguageManager.GetValue("Profil_Restart");
        lChildGO.Find("Demarrer/Text").GetComponent<Text>().text = LanguageManager.GetValue("Profil_Start");
        lChildGO.Find("Arreter/Text").GetComponent<Text>().text = LanguageManager.GetValue("Profil_Stop");
    }
}
