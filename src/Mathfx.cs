using UnityEngine;

// Easing curves for the camera and the UI animations, and the nearest point of a polyline.
public static class Mathfx
{
    // Ease in and out (smoothstep): slow start, slow arrival; t is clamped to 0..1.
    public static float Hermite(float start, float end, float t)
    {
        t = Mathf.Clamp01(t);
        return Mathf.Lerp(start, end, t * t * (3f - 2f * t));
    }

    public static Vector3 Hermite(Vector3 start, Vector3 end, float t)
    {
        return Vector3.Lerp(start, end, Hermite(0f, 1f, t));
    }

    // "Boing": runs past the end (about 22 % of the way at t = 0.4), swings back and settles on
    // it exactly at t = 1; t is clamped to 0..1.
    public static float Berp(float start, float end, float t)
    {
        t = Mathf.Clamp01(t);
        float lEase = 1f - Mathf.Pow(1f - t, 3f) * Mathf.Cos(t * 450f * Mathf.Deg2Rad);
        return start + (end - start) * lEase;
    }

    public static Vector2 Berp(Vector2 start, Vector2 end, float t)
    {
        return new Vector2(Berp(start.x, end.x, t), Berp(start.y, end.y, t));
    }

    // Nearest point to p on the segments joining consecutive points of the line (an open line:
    // the last point is not joined back to the first), and its distance to p.
    public static Vector3 GetNearestPoint(Vector3 p, Vector3[] line, out float distance)
    {
        Vector3 lNearest = line[0];
        distance = Vector3.Distance(p, lNearest);
        for (int i = 0; i + 1 < line.Length; i++)
        {
            Vector3 lSeg = line[i + 1] - line[i];
            float lLength2 = Vector3.Dot(lSeg, lSeg);
            float lRatio = lLength2 > 0f ? Mathf.Clamp01(Vector3.Dot(p - line[i], lSeg) / lLength2) : 0f;
            Vector3 lPoint = line[i] + lSeg * lRatio;
            float lDist = Vector3.Distance(p, lPoint);
            if (lDist < distance)
            {
                distance = lDist;
                lNearest = lPoint;
            }
        }
        return lNearest;
    }
}
