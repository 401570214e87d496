using System.Collections;
using UnityEngine;

// Slides Target by a distance from where it stands: up (Vertical) or right (Horizontal) for a
// positive distance.
public class UIAnim_Slide : UIAnimation
{
    public AnimOrientation Orientation { get; private set; }
    public float Distance { get; private set; }
    public InterpolationType IntrpType { get; private set; }

    public UIAnim_Slide(float pDuration, RectTransform pTarget, AnimOrientation pOrientation, float pDistance, InterpolationType pType, float pDelay) : base(false, pDuration, pTarget, pDelay)
    {
        Orientation = pOrientation;
        Distance = pDistance;
        IntrpType = pType;
    }

    public override IEnumerator DoAnimation()
    {
        Vector3 lMove = (Orientation == AnimOrientation.Vertical ? Vector3.up : Vector3.right) * Distance;
        return Animate(IntrpType, () =>
        {
            Vector3 lStart = Target.anchoredPosition3D;
            return k => Target.anchoredPosition3D = lStart + lMove * k;
        });
    }
}
