/*
 * Applies keys read from Style objects onto Unity UI Text, RectTransform and Image components and
 * onto materials, through static methods that each take a style and a target. ApplyOnImg ends by
 * calling ApplyOnPhoto, so image styling and shadow styling happen in one pass. ApplyDefault is a
 * separate setup step: it loads named prefabs from Resources, writes sprites and colors from
 * matching styles into them, and records most of them in the shared AllPrefabs dictionary. Within
 * each method, later keys overwrite earlier ones, so the order of the checks decides which key
 * wins.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.IO;

/// <summary>
/// Applies keys from a Style onto Unity UI elements, materials and the menu prefabs loaded
/// from Resources. Each key is applied only when the style defines it, except where noted.
/// </summary>
public class ContentStyle
{
    #region News social
    private Vector2 size = new Vector2(900, 600);


    #endregion


    /// <summary>
    /// Shared across the program and keyed by the same name used for Resources.Load and
    /// Style.GetStyle. ApplyDefault fills it with Add, so a second ApplyDefault call throws on the
    /// first repeated name; its catch logs the error and the rest of that pass is skipped.
    /// </summary>
    public static Dictionary<string, GameObject> AllPrefabs = new Dictionary<string, GameObject>();

    /// <summary>
    /// A null text or style logs a message and returns before anything changes. The steps run in
    /// order, so where two keys set the same property the later one wins.
    /// </summary>
    public static void ApplyOnText(Style lStyle, ref Text txt, bool isTitle = false)
    {
        if (txt == null)
        {
            Debug.Log("Text reference is null");
            return;
        }
        if (lStyle == null)
        {
            Debug.Log("style is null");
            return;
        }
        // isTitle only selects fg_title_color or fg_text_color. If the chosen key is missing, the
        // existing color stays.
        if (isTitle)
        {
            if (lStyle.InfoExist("fg_title_color"))
            {
                txt.color = lStyle.GetColor("fg_title_color", true);
            }
        }
        else
        {
            if (lStyle.InfoExist("fg_text_color"))
            {
                txt.color = lStyle.GetColor("fg_text_color", true);
            }
        }

        if (lStyle.InfoExist("font"))
        {
            try
            {
                // The font name is joined under the styles folder of StreamingAssets. If the
                // constructor throws, a blank Font is assigned instead.
                txt.font = new Font(Path.Combine(Application.streamingAssetsPath, "styles", lStyle.GetString("font")));
            }
            catch { txt.font = new Font(); }
        }
        if (lStyle.InfoExist("text_align"))
        {
            // Matching is case-sensitive. Any value not listed, including "UpperLeft" itself or a
            // misspelling, falls to the default, which is UpperLeft.
            switch (lStyle.GetString("text_align"))
            {
                case "UpperMiddle":
                    txt.alignment = TextAnchor.UpperCenter;
                    break;
                case "UpperRight":
                    txt.alignment = TextAnchor.UpperRight;
                    break;
                case "MiddleLeft":
                    txt.alignment = TextAnchor.MiddleLeft;
                    break;
                case "Middle":
                    txt.alignment = TextAnchor.MiddleCenter;
                    break;
                case "MiddleRight":
                    txt.alignment = TextAnchor.MiddleRight;
                    break;
                case "LowerLeft":
                    txt.alignment = TextAnchor.LowerLeft;
                    break;
                case "LowerMiddle":
                    txt.alignment = TextAnchor.LowerCenter;
                    break;
                case "LowerRight":
                    txt.alignment = TextAnchor.LowerRight;
                    break;
                default:
                    txt.alignment = TextAnchor.UpperLeft;
                    break;

            }
        }
        // Only the text present at call time is converted, not text assigned later. If both
        // uppercase and lowercase are "true" in any letter case, lowercase runs second and wins.
        if (lStyle.InfoExist("uppercase"))
        {
            if (lStyle.GetString("uppercase").ToLower() == "true")
            {
                txt.text = txt.text.ToUpper();
            }
        }


        if (lStyle.InfoExist("lowercase"))
        {
            if (lStyle.GetString("lowercase").ToLower() == "true")
            {
                txt.text = txt.text.ToLower();
            }
        }

        // This is checked after the title and body color keys, so fg-color overrides them whenever
        // both exist.
        if (lStyle.InfoExist("fg-color"))
        {
            txt.color = lStyle.GetColor("fg-color", true);
        }
        // The presence of TakeAll alone turns on best fit; its value is never read.
        if (lStyle.InfoExist("TakeAll"))
        {
            txt.resizeTextForBestFit = true;
        }
    }

    /// <summary>
    /// Expects a non-null style and a box that carries an Image. Height is set along the current
    /// anchors only when the key exists, but the background sprite is assigned on every call.
    /// </summary>
    public static void ApplyOnBox(Style lStyle, ref RectTransform box)
    {
        if (lStyle.InfoExist("height"))
        {
            box.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lStyle.GetInteger("height", true));
        }
        box.GetComponent<Image>().sprite = lStyle.GetSprite("background", true);
    }

    /// <summary>
    /// The plain color key is applied first, so bg_title_color or bg_text_color overrides it. For
    /// body images, image is assigned after bg_text and replaces that sprite when both exist.
    /// Shadow settings are applied last through ApplyOnPhoto.
    /// </summary>
    public static void ApplyOnImg(Style lStyle, ref Image img, bool isTitle = false)
    {

        if (lStyle.InfoExist("color"))
        {
            img.GetComponent<Image>().color = lStyle.GetColor("color", true);
        }
        if (isTitle)
        {
            if (lStyle.InfoExist("backgroundTitle"))
            {
                img.GetComponent<Image>().sprite = lStyle.GetSprite("backgroundTitle", true);
            }
            if (lStyle.InfoExist("bg_title_color"))
            {
                img.GetComponent<Image>().color = lStyle.GetColor("bg_title_color", true);
            }
        }
        else
        {
            if (lStyle.InfoExist("bg_text_color"))
            {
                img.GetComponent<Image>().color = lStyle.GetColor("bg_text_color", true);
            }
            if (lStyle.InfoExist("bg_text"))
            {
                img.GetComponent<Image>().sprite = lStyle.GetSprite("bg_text", true);
            }
            if (lStyle.InfoExist("image"))
            {
                img.GetComponent<Image>().sprite = lStyle.GetSprite("image", true);
            }
        }


        ApplyOnPhoto(lStyle, ref img);
    }

    /// <summary>
    /// A Shadow component is added only when the object has none, so applying twice to the same
    /// object sets its one shadow again.
    /// </summary>
    public static void ApplyOnPhoto(Style lStyle, ref Image img)
    {
        // Only the shadow key must exist. Its color and distance keys are optional and each has a
        // default.
        if (lStyle.InfoExist("shadow"))
        {
            Shadow lShadow = img.gameObject.GetComponent<Shadow>();
            if (lShadow == null)
                lShadow = (Shadow)img.gameObject.AddComponent(typeof(Shadow));
            if (lStyle.InfoExist("shadow_color"))
            {
                lShadow.effectColor = lStyle.GetColor("shadow_color", true);
            }
            else
            {
                // The default shadow is 30% grey at half opacity.
                lShadow.effectColor = new Color(0.3f, 0.3f, 0.3f, 0.5f);
            }

            if (lStyle.InfoExist("shadow_distance"))
            {
                lShadow.effectDistance = lStyle.GetVec3("shadow_distance", true);
            }
            else
            {
                // The default offset is 5 units right and, because the y value is negative, 5
                // units down.
                lShadow.effectDistance = new Vector2(5, -5);
            }


        }
    }

    /// <summary>
    /// A null material only logs a warning. A language-specific texture is preferred when the style
    /// has one: with CurrentLanguage "en", the key img-en is tried before plain img.
    /// </summary>
    public static void ApplyOnMat(Style lStyle, ref Material mat)
    {
        if (mat == null)
        {
            Debug.LogWarning("No Material to set texture on." + lStyle);
            return;
        }
        Texture tex = null;
        string lLanguage = LanguageManager.CurrentLanguage;
        if (lStyle.InfoExist("img-" + lLanguage))
        {
            tex = lStyle.GetTexture2D("img-" + lLanguage, true);
        }
        else
        {
            tex = lStyle.GetTexture2D("img", true);
        }
        // _MainTex is written first. If mainTexture still reads null, either tex is null or the
        // shader's main texture property is not _MainTex, and the direct assignment covers the
        // second case. The warning appears only when both attempts leave null.
        mat.SetTexture("_MainTex", tex);
        if (mat.mainTexture == null)
        {
            mat.mainTexture = tex;
            if (mat.mainTexture == null)
            {

                Debug.LogWarning("Unable to Put Texture on material :" + mat.name);
            }
        }
    }


    /// <summary>
    /// Edits the prefab assets returned by Resources.Load, so copies instantiated afterwards carry
    /// these sprites and colors. Any exception, such as a missing prefab or a child path that Find
    /// cannot resolve, jumps to the catch. Every later prefab in the sequence is then left
    /// unstyled, and only the exception message is logged.
    /// </summary>
    public static void ApplyDefault()
    {
        try
        {
            string lName = "";
            Style lStyle;
            GameObject lGO;

            lName = "Accueil";
            lStyle = Style.GetStyle(lName);

            // Simple MenuItem
            lName = "SimpleMenuItem";
            lStyle = Style.GetStyle(lName);
            lGO = Resources.Load<GameObject>(lName);
            AllPrefabs.Add(lName, lGO);
            // The root background and the Image child's bullet come from the bg-img and puce keys
            // of the style with the prefab's name. The next two item prefabs follow the same
            // pattern.
            lGO.transform.GetComponent<Image>().sprite = lStyle.GetSprite("bg-img", true);
            lGO.transform.Find("Image").GetComponent<Image>().sprite = lStyle.GetSprite("puce", true);

            // Icon MenuItem
            lName = "IconMenuItem";
            lStyle = Style.GetStyle(lName);
            lGO = Resources.Load<GameObject>(lName);
            AllPrefabs.Add(lName, lGO);
            lGO.transform.GetComponent<Image>().sprite = lStyle.GetSprite("bg-img", true);
            lGO.transform.Find("Image").GetComponent<Image>().sprite = lStyle.GetSprite("puce", true);

            // Icon MenuItem Ville
            lName = "CityMenuItem";
            lStyle = Style.GetStyle(lName);
            lGO = Resources.Load<GameObject>(lName);
            AllPrefabs.Add(lName, lGO);
            // City and Rando items also tint their root Image with the style's color key, besides
            // setting its sprite.
            Image lMainVille = lGO.transform.GetComponent<Image>();
            lMainVille.color = lStyle.GetColor("color", true);
            lMainVille.sprite = lStyle.GetSprite("bg-img", true);
            lGO.transform.Find("Image").GetComponent<Image>().sprite = lStyle.GetSprite("puce", true);

            // Icon MenuItem Rando
            lName = "RandoMenuItem";
            lStyle = Style.GetStyle(lName);
            lGO = Resources.Load<GameObject>(lName);
            AllPrefabs.Add(lName, lGO);
            Image lMain = lGO.transform.GetComponent<Image>();
            lMain.color = lStyle.GetColor("color", true);
            lMain.sprite = lStyle.GetSprite("bg-img", true);
            lGO.transform.Find("Image").GetComponent<Image>().sprite = lStyle.GetSprite("puce", true);
            // Rando items also take triangleMenu on their Background child.
            lGO.transform.Find("Background").GetComponent<Image>().sprite = lStyle.GetSprite("triangleMenu", true);

            lName = "ProfilElevation";
            lStyle = Style.GetStyle(lName);
            lGO = Resources.Load<GameObject>(lName);
            AllPrefabs.Add(lName, lGO);

            //
            // Smart Chart 
            //
            Image lProfilElevationFG = lGO.transform.Find("BackgroundSmartChart").GetComponent<Image>();

            //
            // Speed setting
            //
            Image lProfilElevationBGPopup = lGO.transform.Find("Speed").GetComponent<Image>();
            // The speed popup background is tinted with bg-color from the ProfilElevation style.
            lProfilElevationBGPopup.color = lStyle.GetColor("bg-color", true);
            Image lProfilElevationIconSpeed = lGO.transform.Find("Speed/SpeedButton/Image 1").GetComponent<Image>();
            lProfilElevationIconSpeed.sprite = lStyle.GetSprite("speed", true);

            Image lProfilElevationPause = lGO.transform.Find("SimuMenu/Buttons/Pause/Image").GetComponent<Image>();
            lProfilElevationPause.sprite = lStyle.GetSprite("pause", true);
            Image lProfilElevationReprend = lGO.transform.Find("SimuMenu/Buttons/Reprendre/Image").GetComponent<Image>();
            // The resume and start buttons both use the demarrer sprite.
            lProfilElevationReprend.sprite = lStyle.GetSprite("demarrer", true);
            Image lProfilElevationStop = lGO.transform.Find("SimuMenu/Buttons/Arreter/Image 1").GetComponent<Image>();
            lProfilElevationStop.sprite = lStyle.GetSprite("stop", true);
            Image lProfilElevationStart = lGO.transform.Find("SimuMenu/Buttons/Demarrer/Image 1").GetComponent<Image>();
            lProfilElevationStart.sprite = lStyle.GetSprite("demarrer", true);


            //
            // Difficult Bloc
            //
            lStyle = Style.GetStyle("Default_Rando");
            // DifficultyBloc is styled from the Default_Rando style and, unlike the other prefabs
            // here, is not recorded in AllPrefabs.
            lGO = Resources.Load<GameObject>("DifficultyBloc");
            Image lDifficultyBlockImage = lGO.transform.Find("Items").GetComponent<Image>();
            lDifficultyBlockImage.sprite = lStyle.GetSprite("notation_icon", true);

            // Fiche de base

            lName = "FicheServiceBase";
            lStyle = Style.GetStyle(lName);
            lGO = Resources.Load<GameObject>(lName);
            AllPrefabs.Add(lName, lGO);

            Image lFicheBaseMainQR = lGO.transform.Find("QRCodeCompanion/BackQR/White").GetComponent<Image>();
            // The QR backing and the arrow are tinted with main-color from the main style, while
            // their sprites come from the FicheServiceBase style.
            lFicheBaseMainQR.color = Style.GetStyle("main").GetColor("main-color", true);
            lFicheBaseMainQR.sprite = lStyle.GetSprite("bg-img", true);

            Image lFicheBaseArrow = lGO.transform.Find("QRCodeCompanion/Arrow").GetComponent<Image>();
            lFicheBaseArrow.color = Style.GetStyle("main").GetColor("main-color", true);
            lFicheBaseArrow.sprite = lStyle.GetSprite("puce", true);

        }
        catch (Exception e)
        {
            Debug.LogError("Unable to Apply Default : " + e.Message);
        }
    }

}
