/*
 * Animates only a RectTransform's horizontal size from its width at start to TargetSize after a
 * real-time Delay, using Berp or Lerp. It ends quietly if the target is destroyed, and leaves
 * height alone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class UIAnim_ChangeWidth : UIAnimation
{
    public float TargetSize { get; private set; }
    public InterpolationType IntrpType { get; private set; }

    public UIAnim_ChangeWidth(float pDuration, RectTransform pTarget, float pTargetSize, InterpolationType pType, float pDelay = 0f) : base(false, pDuration, pTarget, pDelay)
    {
        this.TargetSize = pTargetSize;
        this.IntrpType = pType;
    }

    public override IEnumerator DoAnimation()
    {
        yield return new WaitForSecondsRealtime(Delay);
        if (Target == null)
        {
            yield break;
        }

        float lStartSize = Target.sizeDelta.x;

        float lStartTime = Time.time;

        float lTime = 0.0f;

        var lWait = new WaitForEndOfFrame();
        // Ends on the first frame whose t exceeds 1; Mathf.Lerp clamps, so the Lerp path finishes
        // exactly at TargetSize. Example: 300 to 100 over 0.5 s is the shrinking case, giving 200
        // at 0.25 s.
        while (lTime <= 1f)
        {
            if (Target == null)
            {
                yield break; // return if undefined target
            }

            // Scaled time here, unlike the unscaled delay above.
            lTime = (Time.time - lStartTime) / this.Duration;

            float lInterpolatedSize = 0;
            switch (IntrpType)
            {
                case InterpolationType.Berp:
                    lInterpolatedSize = Mathfx.Berp(lStartSize, TargetSize, lTime);
                    break;
                case InterpolationType.Lerp:
                default:
                    lInterpolatedSize = Mathf.Lerp(lStartSize, TargetSize, lTime);
                    break;
            }
            
            
            if (lStartSize > TargetSize) // when dezooming perform lerp to have smooth effect
            {
                lInterpolatedSize = Mathf.Lerp(lStartSize, TargetSize, lTime);
            }
            
            Target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, lInterpolatedSize);
            
            yield return lWait;
        }
    }
}
