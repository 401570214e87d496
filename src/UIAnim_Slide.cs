using System.Collections;
using UnityEngine;

// Slides Target up by a distance (down if negative) from where it stands; Vertical is the only
// orientation.
public class UIAnim_Slide : UIAnimation
{
    public float Distance { get; private set; }
    public InterpolationType IntrpType { get; private set; }

    public UIAnim_Slide(float pDuration, RectTransform pTarget, AnimOrientation pOrientation, float pDistance, InterpolationType pType, float pDelay) : base(false, pDuration, pTarget, pDelay)
    {
        Distance = pDistance;
        IntrpType = pType;
    }

    public override IEnumerator DoAnimation()
    {
        Vector3 lMove = Vector3.up * Distance;
        return Animate(IntrpType, () =>
        {
            Vector3 lStart = Target.anchoredPosition3D;
            return k => Target.anchoredPosition3D = lStart + lMove * k;
        });
    }
}
