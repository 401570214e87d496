using System;
using System.Collections;
using UnityEngine;

// Base of the UI animations: one RectTransform animated over Duration seconds after Delay
// seconds; DoAnimation is the coroutine that plays it. The loop flag of the constructor is kept
// by no animation.
public abstract class UIAnimation
{
    public float Duration { get; private set; }
    public RectTransform Target { get; private set; }
    public float Delay { get; private set; }

    protected UIAnimation(bool pLoop, float pDuration, RectTransform pTarget, float pDelay)
    {
        Duration = pDuration;
        Target = pTarget;
        Delay = pDelay;
    }

    public abstract IEnumerator DoAnimation();

    // Eased progress of a time ratio: Lerp is linear, Berp overshoots and settles; both end on 1.
    protected static float Ease(InterpolationType pType, float pTime)
    {
        return pType == InterpolationType.Berp ? Mathfx.Berp(0f, 1f, pTime) : Mathf.Clamp01(pTime);
    }

    // Shared loop of the move, turn and slide animations: waits Delay (real time), calls pBegin
    // (which reads the start values and returns the step), then hands the step the eased progress
    // once per frame, the last time exactly 1. Stops if Target is destroyed.
    protected IEnumerator Animate(InterpolationType pType, Func<Action<float>> pBegin)
    {
        yield return new WaitForSecondsRealtime(Delay);
        if (Target == null)
        {
            yield break;
        }
        Action<float> lStep = pBegin();
        float lStartTime = Time.time;
        while (Target != null)
        {
            float lTime = Duration > 0f ? (Time.time - lStartTime) / Duration : 1f;
            lStep(Ease(pType, lTime));
            if (lTime >= 1f)
            {
                yield break;
            }
            yield return null;
        }
    }
}
