// Plane geometry in the horizontal XZ plane (y is ignored unless said otherwise), for zone outlines and the camera's area limits.
using System.Collections.Generic;
using UnityEngine;

public static class Geometry
{
    // True when segment a1-a2 crosses segment b1-b2: a1 and a2 lie on different sides of the line
    // b1-b2, where a point on that line counts as on its left (the inner side of the
    // counterclockwise sides A-B, B-C, C-D, D-A of a tile, whose border points are inside), and
    // the crossing lies on b1-b2. A crossing exactly at b2 counts only when the outer end of a1-a2
    // is not beyond b2 along b1-b2, so a tile corner is counted by one side only. A zone outline
    // that touches or runs along a tile side thus does not cross it, and GetIntersectionVector3 is
    // defined whenever this is true. Computed in double, so points on tile borders are exact.
    public static bool Intersects(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
    {
        double bx = (double)b2.x - b1.x;
        double bz = (double)b2.z - b1.z;
        bool lA1Left = Cross(bx, bz, (double)a1.x - b1.x, (double)a1.z - b1.z) >= 0;
        bool lA2Left = Cross(bx, bz, (double)a2.x - b1.x, (double)a2.z - b1.z) >= 0;
        if (lA1Left == lA2Left)
            return false;
        double u = PositionOnSecond(a1, a2, b1, b2);
        if (u < 0 || u > 1)
            return false;
        Vector3 lOuter = lA1Left ? a2 : a1;
        return u < 1 || ((double)lOuter.x - b2.x) * bx + ((double)lOuter.z - b2.z) * bz <= 0;
    }

    // Where the line through a1, a2 meets the line through b1, b2 (lines, not segments). The point
    // is taken on the second line, y included, so a cut on a tile side lies exactly on that side.
    public static Vector3 GetIntersectionVector3(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
    {
        double u = PositionOnSecond(a1, a2, b1, b2);
        return new Vector3((float)(b1.x + ((double)b2.x - b1.x) * u), (float)(b1.y + ((double)b2.y - b1.y) * u),
            (float)(b1.z + ((double)b2.z - b1.z) * u));
    }

    // True when the ray from p towards +x crosses segment a-b. The segment covers z in a half-open
    // range (an end at p's height counts as below), so a ray through a vertex shared by two edges
    // counts once if the outline passes through and zero or two times if it turns back, and a
    // horizontal edge never counts: an odd count over closed outlines means p is inside.
    public static bool HorizRightIntersects(Vector3 p, Vector3 a, Vector3 b, bool debug = false)
    {
        if (debug)
            Debug.Log("HorizRightIntersects p=" + p + " a=" + a + " b=" + b);
        if ((a.z > p.z) == (b.z > p.z))
            return false;
        float lCrossX = a.x + (p.z - a.z) * (b.x - a.x) / (b.z - a.z);
        return lCrossX > p.x;
    }

    // Inside the box, borders included. Note the order: minX, maxX, maxZ, minZ.
    public static bool InsideAABB(Vector3 p, float minX, float maxX, float maxZ, float minZ)
    {
        return p.x >= minX && p.x <= maxX && p.z >= minZ && p.z <= maxZ;
    }

    // [0] is the mean of the points (y included), [1] = (r, 0, 0) where r is the largest
    // horizontal distance from that centroid to a point.
    public static Vector3[] GetCentroidAndMaxRadius(List<Vector3> points)
    {
        Vector3 lCentroid = Vector3.zero;
        for (int i = 0; i < points.Count; i++)
            lCentroid += points[i];
        lCentroid /= points.Count;

        float lMaxRadius = 0f;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 d = points[i] - lCentroid;
            lMaxRadius = Mathf.Max(lMaxRadius, Mathf.Sqrt(d.x * d.x + d.z * d.z));
        }
        return new Vector3[2] { lCentroid, new Vector3(lMaxRadius, 0f, 0f) };
    }

    // Position of the crossing along b1-b2: 0 at b1, 1 at b2.
    private static double PositionOnSecond(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
    {
        double ax = (double)a2.x - a1.x;
        double az = (double)a2.z - a1.z;
        return Cross((double)b1.x - a1.x, (double)b1.z - a1.z, ax, az) / Cross(ax, az, (double)b2.x - b1.x, (double)b2.z - b1.z);
    }

    private static double Cross(double vx, double vz, double wx, double wz)
    {
        return vx * wz - vz * wx;
    }
}
