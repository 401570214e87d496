/*
 * Shows a loading screen as a lazily created singleton. SetInfo instantiates the LoadingCanvas
 * prefab on first use, and the completion setters and Close then act on that same instance, so
 * SetInfo must run before them. Close slides the first child off screen over half a second and
 * then destroys the whole canvas. While the screen exists, Update quits the application once ten
 * minutes pass without a frame in which isDownloading is true.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingManager : MonoBehaviour
{
    //Variables
    private static LoadingManager mInstance;
    private static float startTime;
    public static bool isDownloading = false;

    [SerializeField] public Text InfoText;
    [SerializeField] public RectTransform MainBar;
    [SerializeField] public Image MainBarCompletion;
    [SerializeField] public RectTransform SecondBar;
    [SerializeField] public Image SecondBarCompletion;
    /*****************************/
    #region StaticFunctions

    private static LoadingManager CreateLoadingMng()
    {
        LoadingManager lLoadingMng = Instantiate(Resources.Load<GameObject>("LoadingCanvas")).GetComponent<LoadingManager>();
        // The timer starts at creation, so the quit countdown runs from the moment the canvas
        // appears.
        startTime = Time.time;
        return lLoadingMng;
    }

    /// <summary>
    /// Set the Information Text
    /// </summary>
    /// <param name="pTxt"></param>
    public static void SetInfo(string pTxt)
    {
        if (mInstance == null)
        {
            mInstance = CreateLoadingMng();
        }

        if (mInstance != null)
        {
            mInstance.InfoText.text = pTxt;
        }
    }
    public static void SetMainCompletion(float percent, bool active = true)
    {
        mInstance.MainBar.gameObject.SetActive(active);
        mInstance.MainBarCompletion.fillAmount = percent;
    }
    public static void SetSecondCompletion(float percent = 0f, bool active = true)
    {
        mInstance.SecondBar.gameObject.SetActive(active);
        mInstance.SecondBarCompletion.fillAmount = percent;
    }
    public static void Close()
    {
        mInstance.StartDestroy();
    }
    #endregion /*Static Functions*/

    /******************************************/
    #region Functions

    private void StartDestroy()
    {
        StartCoroutine(Destroying());
    }
    private IEnumerator Destroying()
    {
        UIAnim_Slide lSlide = new UIAnim_Slide(0.5f, transform.GetChild(0).GetComponent<RectTransform>(), AnimOrientation.Vertical, 1100.0f, InterpolationType.Lerp, 0f);
        yield return StartCoroutine(lSlide.DoAnimation());

        // Once destroyed, mInstance compares equal to null under Unity's object equality, so the
        // next SetInfo creates a fresh canvas.
        DestroyImmediate(mInstance.gameObject, true);
    }
    private void Update()
    {
        if (isDownloading)
        {
            startTime = Time.time;
        }

        // The limit is 600 seconds, counted from creation or from the last frame in which
        // isDownloading was true.
        if (Time.time - startTime > 60f * 10f)
        {
            Application.Quit();
        }
    }

    #endregion /*Functions*/
}
