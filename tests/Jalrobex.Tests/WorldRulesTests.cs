using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Terrain_AutoDDS;
using UnityEngine;
using Xunit;

// Rules of the plane geometry, DDS headers, the cut of a zone to a tile, and OBJ import.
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

        // Centroid: mean of the points, y included; radius: horizontal only.
        Vector3[] lCentroid = Geometry.GetCentroidAndMaxRadius(new List<Vector3> { new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 0, 4), new Vector3(0, 12, 4) });
        Assert.Equal(new Vector3(2, 3, 2), lCentroid[0]);
        Assert.Equal(Mathf.Sqrt(8f), lCentroid[1].x, 4);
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

    [Fact]
    public void DdsHeaderGivesSizeFormatAndTheDataAfterIt()
    {
        // 8 x 4 DXT5: two 16-byte blocks after the 128-byte header.
        byte[] lFile = new byte[128 + 32];
        Encoding.ASCII.GetBytes("DDS ").CopyTo(lFile, 0);
        BitConverter.GetBytes(124).CopyTo(lFile, 4);
        BitConverter.GetBytes(4).CopyTo(lFile, 12);
        BitConverter.GetBytes(8).CopyTo(lFile, 16);
        BitConverter.GetBytes(32).CopyTo(lFile, 76);
        Encoding.ASCII.GetBytes("DXT5").CopyTo(lFile, 84);
        lFile[128] = 0xAB;
        lFile[159] = 0xCD;
        string lPath = Path.Combine(Path.GetTempPath(), "t2-" + Guid.NewGuid().ToString("N") + ".dds");
        File.WriteAllBytes(lPath, lFile);
        DDSInfoAndData lDds = DDSHandler.ReadDDSInfoAndDataFromFile(lPath);
        Assert.Equal((8, 4, TextureFormat.DXT5, 32), (lDds.width, lDds.height, lDds.format, lDds.imageDataBytes.Length));
        Assert.Equal(0xAB, lDds.imageDataBytes[0]);
        Assert.Equal(0xCD, lDds.imageDataBytes[31]);
        Encoding.ASCII.GetBytes("DX10").CopyTo(lFile, 84);
        File.WriteAllBytes(lPath, lFile);
        Assert.Throws<NotSupportedException>(() => DDSHandler.ReadDDSInfoAndDataFromFile(lPath));
        File.Delete(lPath);

        // The sample nodata tile: 16 x 16 DXT1 with its 5 mip levels, 16 + 4 + 1 + 1 + 1 blocks of 8 bytes.
        lDds = DDSHandler.ReadDDSInfoAndDataFromFile(ConfigurationManager.rgbNodataFilePath);
        Assert.Equal((16, 16, TextureFormat.DXT1, 23 * 8), (lDds.width, lDds.height, lDds.format, lDds.imageDataBytes.Length));
    }
}
