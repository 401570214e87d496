using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Rules of the plane geometry and of the cut of a zone to a tile.
[Collection("kiosk")]
public class WorldRulesTests
{
    static List<Vector3> Ring(params float[] xz)
    {
        var lRing = new List<Vector3>();
        for (int i = 0; i < xz.Length; i += 2)
            lRing.Add(new Vector3(xz[i], 0, xz[i + 1]));
        return lRing;
    }

    [Fact]
    public void EvenOddTestFindsInsideOfAConcaveShapeWithAHole()
    {
        // A U opening north (notch x 10..20, z 10..30) with a square hole in its base.
        var lShape = new List<List<Vector3>>
        {
            Ring(0, 0, 30, 0, 30, 30, 20, 30, 20, 10, 10, 10, 10, 30, 0, 30, 0, 0),
            Ring(2, 2, 8, 2, 8, 8, 2, 8, 2, 2)
        };
        Assert.True(CameraManager.InsideShape(new Vector3(5, 0, 20), lShape));
        Assert.False(CameraManager.InsideShape(new Vector3(15, 0, 20), lShape));
        Assert.False(CameraManager.InsideShape(new Vector3(5, 0, 5), lShape));
        // The ray along z = 10 runs through the notch's corners (10,10) and (20,10).
        Assert.True(CameraManager.InsideShape(new Vector3(9, 0, 10), lShape));
        Assert.False(ZoneModule.InsideShape(new Vector3(15, 0, 20), new ZoneDataAndMinMax(lShape, 0, 0)));
        Assert.True(ZoneModule.InsideShape(new Vector3(25, 0, 5), new ZoneDataAndMinMax(lShape, 0, 0)));
    }

    // The cut of ZoneModule.Setup: a zone outline against a tile's box (AABBCutAndDecimate, level 16).
    static List<string> Cut(List<Vector3> pRing, Bounds pTile)
    {
        ZoneModule lModule = BaseApplication.GetInstance().GetModules().OfType<ZoneModule>().Single();
        MethodInfo lCut = typeof(ZoneModule).GetMethod("AABBCutAndDecimate", BindingFlags.NonPublic | BindingFlags.Instance);
        var lLists = (List<List<Vector3>>)lCut.Invoke(lModule, new object[] { pTile, new ZoneDataAndMinMax(new List<List<Vector3>> { pRing }, 7, 0), 16, false });
        // Segments as point pairs, each written with its smaller end first.
        var lSegments = new List<string>();
        foreach (List<Vector3> lList in lLists)
        {
            for (int i = 0; i + 1 < lList.Count; i += 2)
            {
                string a = Key(lList[i]), b = Key(lList[i + 1]);
                lSegments.Add(string.CompareOrdinal(a, b) < 0 ? a + "-" + b : b + "-" + a);
            }
        }
        lSegments.Sort(StringComparer.Ordinal);
        return lSegments;
    }

    static string Key(Vector3 p) => "(" + p.x + "," + p.z + ")";

    [Fact]
    public void ZoneCutToATileIsClosedAlongTheTileSides()
    {
        var lTile = new Bounds(new Vector3(10, 0, 10), new Vector3(10, 0, 10));
        // A square over the tile's lower left quarter: entry at (10,5), exit at (5,10), closed along
        // the bottom and left sides.
        var lExpected = new List<string> { "(10,10)-(10,5)", "(10,10)-(5,10)", "(10,5)-(5,5)", "(5,10)-(5,5)" };
        lExpected.Sort(StringComparer.Ordinal);
        Assert.Equal(lExpected, Cut(Ring(0, 0, 10, 0, 10, 10, 0, 10, 0, 0), lTile));
        // A triangle whose long side runs through two tile corners: that side crosses the tile
        // once at each corner, so it is kept whole.
        lExpected = new List<string> { "(15,5)-(5,15)", "(15,5)-(5,5)", "(5,15)-(5,5)" };
        lExpected.Sort(StringComparer.Ordinal);
        Assert.Equal(lExpected, Cut(Ring(0, 0, 20, 0, 0, 20, 0, 0), lTile));
    }
}
