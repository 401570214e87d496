// Sorts points by ascending z (the points on a tile's left or right side).
using System.Collections.Generic;
using UnityEngine;

public class Vector3MinZComparer : IComparer<Vector3>
{
    public int Compare(Vector3 a, Vector3 b)
    {
        return a.z.CompareTo(b.z);
    }
}
