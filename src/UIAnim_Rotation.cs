using System.Collections;
using UnityEngine;

// Turns Target to the given local Euler angles, the short way round.
public class UIAnim_Rotation : UIAnimation
{
    public Vector3 TargetAngles { get; private set; }
    public InterpolationType IntrpType { get; private set; }

    public UIAnim_Rotation(float pDuration, RectTransform pTarget, Vector3 pAngles, InterpolationType pType, float pDelay) : base(false, pDuration, pTarget, pDelay)
    {
        TargetAngles = pAngles;
        IntrpType = pType;
    }

    // Quaternion.Lerp clamps, so a Berp overshoot is cut at the target.
    public override IEnumerator DoAnimation()
    {
        return Animate(IntrpType, () =>
        {
            Quaternion lStart = Target.localRotation;
            Quaternion lEnd = Quaternion.Euler(TargetAngles);
            return k => Target.localRotation = Quaternion.Lerp(lStart, lEnd, k);
        });
    }
}
