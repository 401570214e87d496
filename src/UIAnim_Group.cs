using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Plays its animations in parallel (each after its own delay) on CoroutineObject, so they go on
// even if the caller's object deactivates; DoAnimation ends when the last one has ended.
public class UIAnim_Group : UIAnimation
{
    private List<UIAnimation> mAnimations = new List<UIAnimation>();
    private int mRunning;

    public UIAnim_Group() : this(false, 0f)
    {
    }

    public UIAnim_Group(bool pLoop, float pDelay) : base(pLoop, 0f, null, pDelay)
    {
    }

    public void AddAnimation(UIAnimation pAnimation)
    {
        mAnimations.Add(pAnimation);
    }

    public override IEnumerator DoAnimation()
    {
        yield return new WaitForSecondsRealtime(Delay);
        mRunning = mAnimations.Count;
        foreach (UIAnimation lAnimation in mAnimations)
        {
            CoroutineObject.GetInstance().StartCoroutine(Run(lAnimation.DoAnimation()));
        }
        while (mRunning > 0)
        {
            yield return null;
        }
    }

    // Passes the animation's own yields on to the coroutine host, then counts it as ended.
    private IEnumerator Run(IEnumerator pAnimation)
    {
        while (pAnimation.MoveNext())
        {
            yield return pAnimation.Current;
        }
        mRunning--;
    }
}
