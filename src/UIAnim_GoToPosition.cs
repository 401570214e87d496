/*
 * Hands UIAnimation.Animate a step that eases Target from its position once the delay ends to
 * TargetPosition.
 */
using System.Collections;
using UnityEngine;

// Moves Target's anchoredPosition3D to a position.
public class UIAnim_GoToPosition : UIAnimation
{
    public Vector3 TargetPosition { get; private set; }
    public InterpolationType IntrpType { get; private set; }

    public UIAnim_GoToPosition(float pDuration, RectTransform pTarget, Vector3 pPosition, InterpolationType pType, float pDelay) : base(false, pDuration, pTarget, pDelay)
    {
        TargetPosition = pPosition;
        IntrpType = pType;
    }

    public override IEnumerator DoAnimation()
    {
        return Animate(IntrpType, () =>
        {
            Vector3 lStart = Target.anchoredPosition3D;
            // With Berp, k passes 1 (about 1.22 at t = 0.4), so Target overshoots TargetPosition
            // before settling on it.
            return k => Target.anchoredPosition3D = lStart + (TargetPosition - lStart) * k;
        });
    }
}
