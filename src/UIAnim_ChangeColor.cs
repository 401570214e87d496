/*
 * Fades a UI Image's color from its value when the coroutine starts to TargetColor over Duration
 * seconds of scaled time, one step per frame end; with Duration 0 or less it sets the target at
 * once. Example: Duration 0.5 and 0.25 s elapsed give t 0.5, the midpoint color.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIAnim_ChangeColor : UIAnimation {

    private Image mImg;

    public Color TargetColor { get; private set; }

    public UIAnim_ChangeColor(RectTransform pTarget, float pDuration, Color pTargetColor, bool pLoop = false, float pDelay = 0f) : base(pLoop, pDuration, pTarget, pDelay)
    {
        this.mImg = pTarget.GetComponent<Image>();
        this.TargetColor = pTargetColor;
    }

    public override IEnumerator DoAnimation()
    {
        float lStartTime = Time.time;

        float lTime = 0.0f;

        Color lStartColor = mImg.color;
        var lWait = new WaitForEndOfFrame();

        while (lTime < 1f)
        {
            lTime = this.Duration > 0f ? (Time.time - lStartTime) / this.Duration : 1f;

            mImg.color = Color.Lerp(lStartColor, TargetColor, lTime);

            yield return lWait;
        }
    }
}
