// Working data while a zone is cut to a tile: the segment lists (point pairs) inside the tile, and the points found on each tile side (A-B bottom, B-C right, C-D top, D-A left).
using System.Collections.Generic;
using UnityEngine;

public class WindowedListOfSegListPlusBorder
{
    public List<List<Vector3>> listOfSegList = new List<List<Vector3>>();
    public List<Vector3> pointsOnBottomSideAB = new List<Vector3>();
    public List<Vector3> pointsOnRightSideBC = new List<Vector3>();
    public List<Vector3> pointsOnTopSideCD = new List<Vector3>();
    public List<Vector3> pointsOnLeftSideDA = new List<Vector3>();
}
