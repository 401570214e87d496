/*
 * Fades a scrollbar out by making its normal and highlighted colors transparent after fadeDuration
 * seconds without scrolling or dragging, and restores the color saved at Start when scrolling
 * resumes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarScript : MonoBehaviour
{
    public float fadeDuration = 0.5f;

    float currentDuration;
    Scrollbar scrollbar;
    bool isShowing;
    bool isDragging;

    Color lastNormalColor;

    // Use this for initialization
    void Start () {
        scrollbar = GetComponent<Scrollbar>();
        lastNormalColor = scrollbar.colors.normalColor;
        show();
    }
	
	// Update is called once per frame
	void Update () {
		if(isShowing && !isDragging)
        {
            // Only scrollMoved resets currentDuration, so when dragging ends the count resumes
            // from its old value; with the default 0.5, idle time after the last scroll hides it.
            if(currentDuration >= fadeDuration)
            {
                hide();
            }
            else
            {
                currentDuration += Time.deltaTime;
            }
        }
    }

    public void scrollMoved()
    {
        currentDuration = 0;
        if(!isShowing)
        {
            show();
        }
    }

    public void drag(bool dragging)
    {
        isDragging = dragging;
    }

    private void show()
    {
        // Both show and hide do nothing until Start has found the Scrollbar, so early calls leave
        // isShowing unchanged.
        if(null != scrollbar)
        {
            isShowing = true;
            var colors = scrollbar.colors;
            colors.normalColor = lastNormalColor;
            colors.highlightedColor = lastNormalColor;
            scrollbar.colors = colors;
        }
    }

    private void hide()
    {
        if(null != scrollbar)
        {
            isShowing = false;
            var colors = scrollbar.colors;
            colors.normalColor = new Color(0,0,0,0);
            colors.highlightedColor = new Color(0, 0, 0, 0); //only concerns highlighted colors
            scrollbar.colors = colors;
        }
    }
}
