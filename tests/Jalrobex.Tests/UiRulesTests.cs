using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Rules of the UI animations (timing, easing), Mathfx's nearest point and the season flags.
[Collection("kiosk")]
public class UiRulesTests
{
    static RectTransform NewRect(string pName, Vector3 pPosition)
    {
        RectTransform lRect = new GameObject(pName).AddComponent<RectTransform>();
        lRect.anchoredPosition3D = pPosition;
        return lRect;
    }

    // Plays the animation on the coroutine host and returns the time it ended at.
    static float Play(UIAnimation pAnimation, System.Action pEachFrame = null)
    {
        Kiosk.RunToEnd(CoroutineObject.GetInstance(), pAnimation.DoAnimation(), pEachFrame);
        return Time.time;
    }

    [Fact]
    public void GroupPlaysMembersAfterTheirDelaysAndEndsWithTheLast()
    {
        RectTransform lMove = NewRect("AnimMove", new Vector3(0, 0, 0));
        RectTransform lSlide = NewRect("AnimSlide", new Vector3(10, 20, 0));
        RectTransform lTurn = NewRect("AnimTurn", Vector3.zero);
        var lGroup = new UIAnim_Group();
        lGroup.AddAnimation(new UIAnim_GoToPosition(0.5f, lMove, new Vector3(100, 50, 0), InterpolationType.Lerp, 0f));
        lGroup.AddAnimation(new UIAnim_Slide(0.3f, lSlide, AnimOrientation.Vertical, 1100f, InterpolationType.Lerp, 0.4f));
        lGroup.AddAnimation(new UIAnim_Rotation(0.2f, lTurn, new Vector3(0, 0, -90), InterpolationType.Lerp, 0.1f));
        float lStart = Time.time;
        float lSlideStart = 0f, lSlideEnd = 0f;
        var lTurnAngles = new List<float>();
        float lEnd = Play(lGroup, () =>
        {
            if (lSlide.anchoredPosition3D.y == 20f)
                lSlideStart = Time.time;
            if (lSlideEnd == 0f && lSlide.anchoredPosition3D.y == 1120f)
                lSlideEnd = Time.time;
            lTurnAngles.Add(lTurn.localEulerAngles.z);
        });

        // The slide waits its 0.4 s delay (a zero wait costs the group one frame), moves for
        // 0.3 s (a frame more when the float clock rounds down), and the group ends within a frame of it.
        float lFrame = 1f / 30f;
        Assert.InRange(lSlideStart - lStart, 0.4f, 0.4f + 2.5f * lFrame);
        Assert.InRange(lSlideEnd - lSlideStart, 0.3f - 0.001f, 0.3f + lFrame + 0.001f);
        Assert.InRange(lEnd - lSlideEnd, 0f, lFrame + 0.001f);
        Assert.Equal(new Vector3(100, 50, 0), lMove.anchoredPosition3D);
        Assert.Equal(new Vector3(10, 1120, 0), lSlide.anchoredPosition3D);
        Assert.Equal(270f, lTurn.localEulerAngles.z, 3);
        // -90 is reached the short way: through 315, never through 180.
        Assert.Contains(lTurnAngles, a => a > 300f && a < 330f);
        Assert.DoesNotContain(lTurnAngles, a => a > 1f && a < 260f);
        Object.Destroy(lMove.gameObject);
        Object.Destroy(lSlide.gameObject);
        Object.Destroy(lTurn.gameObject);
    }

    [Fact]
    public void LerpGoesStraightWhileBerpOvershootsAndSettles()
    {
        foreach (InterpolationType lType in new[] { InterpolationType.Lerp, InterpolationType.Berp })
        {
            RectTransform lRect = NewRect("Anim" + lType, Vector3.zero);
            var lXs = new List<float>();
            Play(new UIAnim_GoToPosition(1f, lRect, new Vector3(100, 0, 0), lType, 0f), () => lXs.Add(lRect.anchoredPosition3D.x));
            Assert.Equal(100f, lXs[lXs.Count - 1]);
            float lMax = Mathf.Max(lXs.ToArray());
            if (lType == InterpolationType.Lerp)
            {
                Assert.Equal(100f, lMax);
                // 1/30 s frames over 1 s: equal steps of 100 / 30.
                for (int i = lXs.LastIndexOf(0f) + 1; i < lXs.Count && lXs[i] < 100f; i++)
                    Assert.Equal(100f / 30f, lXs[i] - lXs[i - 1], 2);
            }
            else
            {
                Assert.InRange(lMax, 115f, 130f);
            }
            Object.Destroy(lRect.gameObject);
        }
    }

    [Fact]
    public void NearestPointOfAPolylineIsOnItsClosestSegmentOrEnd()
    {
        Vector3[] lLine = { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(20, 0, 10) };
        float lDist;
        Assert.Equal(new Vector3(10, 0, 4), Mathfx.GetNearestPoint(new Vector3(13, 0, 4), lLine, out lDist));
        Assert.Equal(3f, lDist, 4);
        Assert.Equal(new Vector3(20, 0, 10), Mathfx.GetNearestPoint(new Vector3(24, 0, 13), lLine, out lDist));
        Assert.Equal(5f, lDist, 4);
    }

    [Fact]
    public void SeasonFlagsAreDistinctBits()
    {
        SeasonEnum lBoth = SeasonEnum.SUMMER | SeasonEnum.WINTER;
        Assert.True(lBoth.IsSet(SeasonEnum.SUMMER));
        Assert.False(SeasonEnum.SUMMER.IsSet(SeasonEnum.WINTER));
        Assert.False(lBoth.IsSet((SeasonEnum)0));
    }
}
