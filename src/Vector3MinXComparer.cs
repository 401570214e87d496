// Sorts points by ascending x (the points on a tile's bottom or top side).
using System.Collections.Generic;
using UnityEngine;

public class Vector3MinXComparer : IComparer<Vector3>
{
    public int Compare(Vector3 a, Vector3 b)
    {
        return a.x.CompareTo(b.x);
    }
}
