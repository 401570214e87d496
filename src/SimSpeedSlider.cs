using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SimSpeedSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Slider slider;
    Transform uiTouchMask;

    void Awake()
    {
        slider = GetComponent<Slider>();
        // The mask is the fourth child, so the slider prefab's child order must not change.
        uiTouchMask = transform.GetChild(3); //Obtain fixed ref to the UI to hide the standard Unity Slider drag
    }

    public void Show(float val, float dur)
    {
        CrossFadeAlpha(val, dur); //UI Opacity
        slider.interactable = true; //UI interaction
        // The mask follows interactable so that the standard slider drag is hidden only while the
        // slider is in use.
        uiTouchMask.gameObject.SetActive(true);
    }

    public void Hide(float dur)
    {
        CrossFadeAlpha(0, dur); //UI Opacity
        slider.interactable = false; //UI interaction
        uiTouchMask.gameObject.SetActive(false);
    }

    public void CrossFadeAlpha(float val, float dur) //Smooth enter/exit
    {
        transform.GetChild(0).GetComponent<Image>().CrossFadeAlpha(val, dur, false); //UI > image
        slider.targetGraphic.CrossFadeAlpha(val, dur, false); //Slider handle image
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // While the slider is usable it is fully opaque during a press and dims to 0.3 on release.
        if (slider.interactable)
        {
           CrossFadeAlpha(1, .5f);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (slider.interactable)
        {
           CrossFadeAlpha(0.3f, .5f);
        }
    }
}
