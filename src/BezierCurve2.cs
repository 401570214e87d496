/*
 * Turns a list of control points into a sampled smooth curve. getCurvePoints first builds anchor
 * points by inserting midpoints between pairs of controls. It then walks those anchors in groups
 * of four as cubic Bézier segments, and draws a trailing group of three as a quadratic one. Every
 * method is static and keeps no state.
 */
using System.Collections.Generic;
using UnityEngine;

public class BezierCurve2 : MonoBehaviour
{
    // calcule les courbes de bézier à partir des points de controle. (x, y)float[]{...}(x, y)
    public static List<Vector2> getCurvePoints(List<Vector2> controls, float detail)
    {
        // This only logs, and execution continues with the given detail, which is the step added
        // to t: 0.25 yields t = 0, 0.25, 0.5, 0.75 per segment, and t = 1 is never sampled.
        if (detail > 1 || detail < 0)
        {
            Debug.LogError("la valeur de «detail» doit être comprise entre [0, 1[");
        }

        List<Vector2> curvePoints = new List<Vector2>();
        List<Vector2> points = new List<Vector2>();

        // calcul des points essentiels
        for (int i = 1; i < controls.Count - 1; i += 2)
        {
            points.Add(center(controls[i - 1], controls[i]));
            points.Add(controls[i]);
            points.Add(controls[i + 1]);
            if (i + 2 < controls.Count - 1)
            {
                points.Add(center(controls[i + 1], controls[i + 2]));
            }
        }

        Vector2 p1, p2, p3, p4;
        // Steps by four because the closing midpoint of one segment is stored again as the opening
        // point of the next.
        for (int i = 0; i < points.Count - 2; i += 4)
        {
            p1 = points[i];
            p2 = points[i + 1];
            p3 = points[i + 2];
            if (i + 3 > points.Count - 1)
            {
                for (float t = 0; t < 1; t += detail)
                {
                    curvePoints.Add(quadBezier(p1, p2, p3, t));
                }
                continue;
            }
            p4 = points[i + 3];
            for (float t = 0; t < 1; t += detail)
            {
                curvePoints.Add(cubicBezier(p1, p2, p3, p4, t));
            }
        }

        return curvePoints;
    }

    // Z(t) = P1 * (1 - t)^3 + 3 * P2 * t * (1 - t)^2 + 3 * P3 * t^2 * (1 - t) + P4 * t^3
    public static Vector2 cubicBezier(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, float t)
    {
        return new Vector2(
                cubicBezierPoint(p1.x, p2.x, p3.x, p4.x, t),
                cubicBezierPoint(p1.y, p2.y, p3.y, p4.y, t));
    }

    // Z(t) = P1 * (1 - t)^2 + 2 * P2 * t * (1 - t) + P3 * t^2
    public static Vector2 quadBezier(Vector2 p1, Vector2 p2, Vector2 p3, float t)
    {
        return new Vector2(
                quadBezierPoint(p1.x, p2.x, p3.x, t),
                quadBezierPoint(p1.y, p2.y, p3.y, t));
    }

    private static float cubicBezierPoint(float a0, float a1, float a2, float a3, float t)
    {
        return Mathf.Pow(1 - t, 3) * a0 + 3 * Mathf.Pow(1 - t, 2) * t * a1 + 3 * (1 - t) * Mathf.Pow(t, 2) * a2 + Mathf.Pow(t, 3) * a3;
    }

    private static float quadBezierPoint(float a0, float a1, float a2, float t)
    {
        return Mathf.Pow(1 - t, 2) * a0 + 2 * (1 - t) * t * a1 + Mathf.Pow(t, 2) * a2;
    }

    public static Vector2 center(Vector2 p1, Vector2 p2)
    {
        return new Vector2((p1.x + p2.x) / 2, (p1.y + p2.y) / 2);
    }
}
