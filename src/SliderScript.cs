/*
 * Drives a UI Slider that shows playback progress and lets the user scrub it. It also fills
 * altitude and distance labels, which Awake finds by object name. TouchDown and TouchUp mark a
 * drag, and getTouchValue reports the slider value only during a drag. The slider starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderScript : MonoBehaviour
{
    private Slider slider;
    private Text altitudeLabel;
    private Text distanceLabel;
    private bool isSliding;
    
    private void Awake()
    {
        slider = GetComponent<Slider>();
        altitudeLabel = GameObject.Find("Altitude").gameObject.GetComponent<Text>();
        distanceLabel = GameObject.Find("Distance").gameObject.GetComponent<Text>();
        hideSlider();
    }

    public void TouchDown()
    {
        isSliding = true;
    }

    public void TouchUp()
    {
        isSliding = false;
    }

    public float getTouchValue()
    {
        if (isSliding)
        {
            return slider.value;
        }
        else
        {
            // A negative sentinel: callers treat any value below 0 as not dragging.
            return -1f;
        }
    }
    
    public void setValue(float newValue)
    {
        slider.value = newValue;
    }

    public void setAltitude(int altitude)
    {
        altitudeLabel.text = altitude + "m";
    }

    public void setDistance(float distance)
    {
        // Formats with one decimal in the current culture, so 2.36 becomes 2.4 Km.
        distanceLabel.text = distance.ToString("0.0")  + " Km";
    }

    public void showSlider()
    {
        gameObject.SetActive(true);
    }

    public void hideSlider()
    {
        gameObject.SetActive(false);
    }

}
