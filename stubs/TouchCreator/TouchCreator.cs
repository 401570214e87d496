// Stand-in for the TouchCreator helper (builds a fake UnityEngine.Touch from mouse input), written from its callers.
using UnityEngine;

public class TouchCreator
{
    public Vector2 position;
    public Vector2 deltaPosition;
    public int fingerId;
    public TouchPhase phase;

    public Touch Create()
    {
        Touch lTouch = new Touch();
        lTouch.position = position;
        lTouch.deltaPosition = deltaPosition;
        lTouch.fingerId = fingerId;
        lTouch.phase = phase;
        return lTouch;
    }
}
