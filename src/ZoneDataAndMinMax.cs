// One zone's outline (world coordinates) with its ident, colour index and horizontal bounding box, for cutting it to quadtree tiles.
using System.Collections.Generic;
using UnityEngine;

public class ZoneDataAndMinMax
{
    public List<List<Vector3>> listOfListOfPoints;
    public ushort identNumber;
    public int colorIndex;
    // Bounds of every point of every ring; with no points they stay inverted (min > max).
    public float xmin = float.MaxValue;
    public float xmax = float.MinValue;
    public float zmin = float.MaxValue;
    public float zmax = float.MinValue;

    public ZoneDataAndMinMax(List<List<Vector3>> pListOfListOfPoints, ushort pIdentNumber, int pColorIndex)
    {
        listOfListOfPoints = pListOfListOfPoints;
        identNumber = pIdentNumber;
        colorIndex = pColorIndex;
        foreach (List<Vector3> lRing in listOfListOfPoints)
        {
            foreach (Vector3 p in lRing)
            {
                xmin = Mathf.Min(xmin, p.x);
                xmax = Mathf.Max(xmax, p.x);
                zmin = Mathf.Min(zmin, p.z);
                zmax = Mathf.Max(zmax, p.z);
            }
        }
    }
}
