/*
 * Animates a RectTransform's width and height from their size at start to TargetSize. It first
 * waits Delay in unscaled time, uses Berp or Lerp as chosen by IntrpType, and stops quietly if the
 * target is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class UIAnim_ChangeSize : UIAnimation {

    public Vector2 TargetSize { get; private set; }
    public InterpolationType IntrpType { get; private set; }

    public UIAnim_ChangeSize(float pDuration, RectTransform pTarget, Vector2 pTargetSize, InterpolationType pType, float pDelay = 0f) : base( false, pDuration, pTarget, pDelay)
    {        
        this.TargetSize = pTargetSize;
        this.IntrpType = pType;
    }

    public override IEnumerator DoAnimation()
    {
        yield return new WaitForSecondsRealtime(Delay);
        if(Target == null)
        {
            yield break;
        }

        Vector2 lStartSize = Target.sizeDelta;

        float lStartTime = Time.time;

        float lTime = 0.0f;
        var lWait = new WaitForEndOfFrame();
        // The loop ends on the first frame whose t is above 1, which Vector2.Lerp clamps, so on
        // the Lerp path the size lands on TargetSize. Example: 100 to 200 over 1 s reads 125 at
        // 0.25 s.
        while (lTime <= 1f)
        {
            if(Target == null)
            {
                yield break;
            }

            // Progress uses scaled Time.time, while the delay above waits in real time.
            lTime = (Time.time - lStartTime) / this.Duration;

            Vector2 lInterpolatedSize = Vector2.zero;

            switch (IntrpType)
            {
                case InterpolationType.Berp:
                    lInterpolatedSize = Mathfx.Berp(lStartSize, TargetSize, lTime);
                    break;
                case InterpolationType.Lerp:
                default:
                    lInterpolatedSize = Vector2.Lerp(lStartSize, TargetSize, lTime);
                    break;
            }
            
            // Shrinking on either axis replaces the chosen curve with plain Lerp on both axes.
            if(lStartSize.x > TargetSize.x || lStartSize.y > TargetSize.y)
            {
                lInterpolatedSize = Vector2.Lerp(lStartSize, TargetSize, lTime);
            }
            
            Target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, lInterpolatedSize.x);
            Target.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lInterpolatedSize.y);
            
            yield return lWait;
        }
    }
}
