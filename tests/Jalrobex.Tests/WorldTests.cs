using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Terrain_AutoDDS;
using UnityEngine;
using Xunit;
using static Kiosk;

// The 3D world's jobs: terrain, coordinates, camera by touch, taps on the map, POIs, tracks and lifts,
// zones, 3D objects.
[Collection("kiosk")]
public class WorldTests
{
    // The sample terrain (shared/tools/make_sample_terrain.py): pyramid top-left, hill centre.
    const double TopLeftX = 340201, TopLeftY = 6768866, CenterX = 660826, CenterY = 6449491;

    static double SampleHeight(double x, double y)
    {
        double d = Math.Sqrt((x - CenterX) * (x - CenterX) + (y - CenterY) * (y - CenterY));
        return 400.0 + 600.0 * Math.Exp(-(d / 1500.0) * (d / 1500.0));
    }

    static WorldModule World => (WorldModule)BaseApplication.GetInstance().WorldMng;
    static CameraManager Cam => BaseApplication.GetInstance().CameraMgr;
    static DataNode Node(string url) => DataManager.GetInstance().GetNode(url);

    // Where `screen` shows the named map object.
    static Vector2 OnScreen(string screen, string name)
    {
        Match m = Regex.Match(screen, "map " + Regex.Escape(name) + @" \((\d+), (\d+), \d+\)");
        Assert.True(m.Success, name + " is not on screen");
        return new Vector2(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
    }

    static string[] Tiles(string screen) => Regex.Matches(screen, @"map ([0-3]+) \(").Select(m => m.Groups[1].Value).ToArray();

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual);

    static Color Pixel(Material m) => ((Texture2D)m.mainTexture).GetPixel(0, 0);

    static Color MediaPixel(string file)
    {
        var lTex = new Texture2D(2, 2);
        lTex.LoadImage(File.ReadAllBytes("Media/" + file));
        return lTex.GetPixel(0, 0);
    }

    [Fact]
    public void TerrainStreamsHeightTilesAroundTheCameraAndFollowsTheSeason()
    {
        Open("/");
        string[] lHome = Tiles(Kiosk.Run("screen"));
        Assert.NotEmpty(lHome);
        foreach (string lIdent in lHome)
        {
            GameObject lTile = World.transform.Find(lIdent).gameObject;
            Assert.Equal(8, lTile.layer);
            Assert.NotNull(lTile.GetComponent<BoxCollider>());
        }
        // The tile under the hill top: its box reaches the top height of the tile index, and its
        // streamed .raw heights give the hill's height (the top lies on a sample of that tile).
        Vector3 lTop = new Vector3((float)(CenterX - TopLeftX - 320000) / 128f, 0, (float)(CenterY - TopLeftY + 320000) / 128f);
        double lTopHeight = SampleHeight(CenterX, CenterY);
        Assert.True(Physics.Raycast(new Ray(lTop + Vector3.up * 100, Vector3.down), out RaycastHit lHit, 1000, LayerMask.GetMask("Terrain")));
        BoxCollider lBox = (BoxCollider)lHit.collider;
        Assert.Equal(lTopHeight, (lBox.center.y + lBox.size.y / 2) * 128, 1);
        Assert.InRange(World.GetTerrainAltitudeUnder(lTop) * 128, lTopHeight - 0.2, lTopHeight + 0.2);

        // Closer to the ground, finer tiles replace the coarse ones.
        Open("/ete/pratiquer_ete/randonnees/rando_puy");
        Assert.True(Tiles(Kiosk.Run("screen")).Max(t => t.Length) > lHome.Max(t => t.Length));

        Open("/");
        Click("Accueil/SeasonToggle", 1);
        Assert.All(World.GetTiles().Where(t => t.activeSelf), t => Assert.Same(World.winterMat, t.GetComponent<MeshRenderer>().sharedMaterial));
        Click("Accueil/SeasonToggle", 1);
        Assert.Equal(SeasonEnum.SUMMER, Season.saison);
        Assert.All(World.GetTiles().Where(t => t.activeSelf), t => Assert.Same(World.summerMat, t.GetComponent<MeshRenderer>().sharedMaterial));

        // A larger terrain, 600 tiles with imagery seen 100 at a time as the camera travels: the cache
        // fills up to cacheSize - 1 entries, each with its own texture array slot.
        string[] lIdents = Enumerable.Range(0, 601).Select(i => "0" + string.Concat(Enumerable.Range(0, 5).Select(k => (i >> (8 - 2 * k)) & 3))).ToArray();
        using (var lIndex = new BinaryWriter(File.Create("many_tiles.bin")))
            foreach (int i in Enumerable.Range(0, 601))
                lIndex.Write((ulong)(6 << 24 | i) << 32 | (i < 600 ? 1u << 28 : 1u << 29) | 1000u << 14 | 1000u);
        var lCache = new WorldCacheManager("many_tiles.bin", "mnt", "rgb", ConfigurationManager.mntNodataFilePath, ConfigurationManager.rgbNodataFilePath);
        for (var lBuild = lCache.BuildStaticData(); lBuild.MoveNext();) { }
        for (int i = 0; i < 600; i += 100)
            Assert.Equal(WorldModuleState.ReadyToRequest, lCache.PrepareRequests(lIdents.Skip(i).Take(100).ToList()));
        Assert.Equal(100, lIdents.Skip(500).Take(100).Select(t => lCache.ident2texarrayMapper[t]).Where(t => t != 0).Distinct().Count());
        // The last one has heights and no imagery: its heights get a slot too (slot 0, the nodata
        // tile's, is never copied to the arrays in use).
        lCache.PrepareRequests(new[] { lIdents[600] }.ToList());
        Assert.NotEqual(0, lCache.ident2texarrayMapper[lIdents[600]]);
    }

    [Fact]
    public void GpsToWorldSitsOnTheSampleTerrainAndWorldToGpsGoesBack()
    {
        ICoordinatesSystem lCoords = BaseApplication.GetInstance().CoordSystem;
        // The hill's slope, and a point east of the data (no leaf tile there: height 0).
        foreach ((double x, double y) in new[] { (660400.0, 6449100.0), (661700.0, 6449491.0) })
        {
            Vector3 lWorld = lCoords.GPSToWorld(new Vector3((float)x, 0, (float)y));
            Assert.Equal((x - TopLeftX - 320000) / 128, lWorld.x, 3);
            Assert.Equal((y - TopLeftY + 320000) / 128, lWorld.z, 3);
            double lExpected = x > 661450 ? 0 : SampleHeight(x, y);
            Assert.InRange(lWorld.y * 128, lExpected - 2, lExpected + 2);
            Assert.InRange(World.GetTerrainAltitudeUnder(new[] { lWorld })[0], lExpected - 2, lExpected + 2);
            Vector3 lBack = World.WorldToGPS(lWorld);
            Assert.Equal(x, lBack.x, 1);
            Assert.Equal(y, lBack.z, 1);
        }
    }

    [Fact]
    public void DragPansTheCameraAboveTheGroundInsideItsLimitAndTheRotatorTurnsIt()
    {
        Open("/");
        Transform lCam = Cam.transform;
        Quaternion lRotation = lCam.rotation;
        Vector3 lStart = lCam.position;
        Kiosk.Run("drag 960 300 960 700");
        Kiosk.Wait(1);
        Assert.True(lCam.position.z < lStart.z - 1, "the map follows the finger");

        // The rotator turns the view a quarter turn around the ground point in its centre.
        float lYaw = lCam.eulerAngles.y;
        Click("CompassModule/Rotator");
        Assert.Equal((lYaw + 90) % 360, lCam.eulerAngles.y, 1);
        Transform lArrow = At("CompassModule/Arrow");
        Assert.Equal(lCam.eulerAngles.y, lArrow.eulerAngles.z, 1);
        lCam.rotation = lRotation;
        lCam.position = lStart;

        // Put below the floor, the camera is lifted minAltitudeAboveTerrain above the ground.
        Vector3 lTop = new Vector3(4.88f, 0, 4.88f);
        lCam.position = new Vector3(lTop.x, World.GetTerrainAltitudeUnder(lTop), lTop.z);
        Kiosk.Run("drag 960 500 980 500");
        Assert.True(lCam.position.y >= World.GetTerrainAltitudeUnder(lCam.position) + Cam.minAltitudeAboveTerrain - 0.001f);

        // Dragged far west (beside the home screen's panel), the view stops at the west side of cam_limit.
        lCam.position = lStart;
        for (int i = 0; i < 3; i++)
            Kiosk.Run("drag 520 540 1900 540");
        Kiosk.Wait(1);
        float lWest = ConfigurationManager.GetCamLimit()[0].Min(p => p.x);
        Assert.InRange(Cam.CamCenterOnMap().x, lWest - 0.01f, lWest + 0.5f);
        lCam.position = lStart;
    }

    [Fact]
    public void TappingAPoiALiftOrAZoneOpensItsScreen()
    {
        Open("/ete/pratiquer_ete/decouvertes");
        Vector2 p = OnScreen(Kiosk.Run("screen"), "Belvédère du Puy");
        Kiosk.Run($"tap {(int)p.x} {(int)p.y + 20}");   // the billboard stands on its point
        Kiosk.Wait(2);
        Assert.Contains("Title \"Belvédère du Puy\"", Kiosk.Run("screen"));

        Open("/");
        Open("/hiver/pratiquer_hiver/remontees_hiver");
        p = OnScreen(Kiosk.Run("screen"), "Pylone(Clone)");
        Kiosk.Run($"tap {(int)p.x} {(int)p.y}");
        Kiosk.Wait(2);
        Assert.Contains("Title \"Télésiège du Sommet\"", Kiosk.Run("screen"));

        // A zone has no object of its own: tap the terrain in its middle.
        Open("/");
        Open("/ete/pratiquer_ete/espaces");
        Zone lZone = (Zone)Node("/ete/pratiquer_ete/espaces/zone_tourbiere").MapObject;
        Vector3 lMiddle = Cam.WorldToScreenPoint(lZone.PointsList[0].Skip(1).Aggregate(Vector3.zero, (a, b) => a + b) / 4);
        Kiosk.Run($"tap {(int)lMiddle.x} {(int)lMiddle.y}");
        Kiosk.Wait(2);
        Assert.Contains("Title \"Tourbière\"", Kiosk.Run("screen"));
        Open("/");
    }

    [Fact]
    public void ATapOnTheMenuPanelDoesNotReachThePointBehindIt()
    {
        Open("/ete/pratiquer_ete/decouvertes");
        // A title of the list (not a button), with the camera moved so that Belvédère's billboard stands behind it:
        // the tap on its middle stops at the title.
        RectTransform lTitle = (RectTransform)At("DynamicZone/ScrollView/SimpleListMenu(Clone)/TitleItem(Clone)");
        Vector3 lPoint = lTitle.TransformPoint(lTitle.rect.center);
        Transform lCam = Cam.transform, lPoi = Node("/ete/pratiquer_ete/decouvertes/belvedere").MapObject.gameObject.transform;
        Vector3 lStart = lCam.position;
        lCam.position = lPoi.position - Cam.GetCamera().ScreenPointToRay(lPoint).direction * 10;
        Kiosk.Wait(0.1f);
        Vector3 lTap = Cam.GetCamera().WorldToScreenPoint(lPoi.TransformPoint(new Vector3(0, 88, 0)));
        Kiosk.Run($"tap {(int)lTap.x} {(int)lTap.y}");
        Kiosk.Wait(2);
        Assert.DoesNotContain("Title \"Belvédère du Puy\"", Kiosk.Run("screen"));
        lCam.position = lStart;
        Open("/");
    }

    [Fact]
    public void PoisShowWithTheirListFaceTheCameraAndTakeTheSelectedTextureOnTheirSheet()
    {
        Open("/");
        MapObject lHotel = Node("/ete/sejourner_ete/hebergements/hotel_lac").MapObject;
        Transform lPoi = lHotel.gameObject.transform;
        Material lMat = lHotel.gameObject.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(0, lPoi.localScale.x);

        Open("/ete/sejourner_ete/hebergements");
        Assert.True(lPoi.localScale.x > 0);
        Assert.Equal(1, Vector3.Dot(lPoi.forward, Cam.transform.forward), 3);
        Assert.Equal(MediaPixel("poi_hotel.png"), Pixel(lMat));

        Open("/ete/sejourner_ete/hebergements/hotel_lac");
        Assert.Equal(MediaPixel("poi_selected.png"), Pixel(lMat));

        Open("/");
        Assert.Equal(0, lPoi.localScale.x);
        Assert.Equal(MediaPixel("poi_hotel.png"), Pixel(lMat));

        // Markers of a MultiPoint whose style has no poi_color keep their colour once unselected.
        MultiPoint lPlain = (MultiPoint)MapObject.CreateMapObject(SimpleJSON.JSON.Parse("{\"type\": \"MultiPoint\", \"coordinates\": [[660351, 6449466]]}"), lHotel.Data, lHotel.Data.Behaviour.WorldStyle);
        lPlain.CreateGameObject(lHotel.RefModule);
        lPlain.SetImageSelected();
        lPlain.SetImageUnselected();
        Assert.Equal(Color.white, lPlain.gameObject.GetComponentInChildren<MeshRenderer>().sharedMaterial.color);
        UnityEngine.Object.Destroy(lPlain.gameObject);
    }

    [Fact]
    public void TracksAndLiftsAreBuiltInTheirLineModesWithTheirDecorations()
    {
        float s = BaseApplication.GetInstance().CoordSystem.Scale;
        // Line mode 1: a triangular tube, clickable through its box.
        Track lPuy = (Track)Node("/ete/pratiquer_ete/randonnees/rando_puy").MapObject;
        Assert.Equal(lPuy.Points.Length * 3, lPuy.gameObject.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.Same(lPuy, lPuy.gameObject.GetComponent<PritetroSelectable>().mapObj);
        Assert.Equal("tracks", lPuy.gameObject.GetComponent<MeshRenderer>().sharedMaterial.shader.name);

        // Line mode 2 (chairlift): two cables, stations at both ends raised by their TrackObjectInfos,
        // a pylon on the middle point raised by track_deltaHeight.
        Track lLift = (Track)Node("/hiver/pratiquer_hiver/remontees_hiver/telesiege_sommet_hiver").MapObject;
        Transform[] lParts = lLift.gameObject.transform.Cast<Transform>().ToArray();
        Assert.Equal(new[] { "LineLeft", "LineRight", "Gare(Clone)", "Gare(Clone)", "Pylone(Clone)" }, lParts.Select(t => t.name));
        Near(lLift.Points[0] + Vector3.up * 12 * s, lParts[2].position);   // Gare: overrideHeight 12
        Near(lLift.Points[2] + Vector3.up * 12 * s, lParts[3].position);
        Near(lLift.Points[1] + Vector3.up * 10 * s, lParts[4].position);
        Assert.Equal(3, lParts[0].GetComponent<LineRenderer>().positionCount);
        // A middle-object distance below 1 places a pylon on every inner point.
        GameObject lEvery = TrackBuilder.CreateTrack(lLift, Style.CreateStyle(SimpleJSON.JSON.Parse("{\"track_middleObject\": \"Pylone\", \"track_middleObject_distance\": 0.5}"), lLift.Data, "half"));
        Assert.Single(lEvery.transform.Cast<Transform>(), t => t.name == "Pylone(Clone)");
        UnityEngine.Object.Destroy(lEvery);

        // Line mode 0 (drag lift): the cable object lies on the first segment.
        Track lDrag = (Track)Node("/hiver/pratiquer_hiver/remontees_hiver/teleski_combe_hiver").MapObject;
        Transform lCable = lDrag.gameObject.transform.GetChild(0);
        Assert.Equal("Cable(Clone)", lCable.name);
        Near(lDrag.Points[0], lCable.position);
        Assert.Equal(1, Vector3.Dot(lCable.forward, (lDrag.Points[1] - lDrag.Points[0]).normalized), 3);
        Assert.Equal((lDrag.Points[1] - lDrag.Points[0]).magnitude, lCable.localScale.z, 4);   // stretched along it

        // "A75": Autoroute objects on the inner points, with the image of style autoroute75.
        Track lRoad = (Track)Node("/ete/pratiquer_ete/decouvertes/route_acces").MapObject;
        Transform[] lSigns = lRoad.gameObject.transform.Cast<Transform>().ToArray();
        Assert.Equal(2, lSigns.Length);
        Near(lRoad.Points[1], lSigns[0].position);
        Near(lRoad.Points[2], lSigns[1].position);
        Assert.All(lSigns, t => Assert.Equal(MediaPixel("a75.png"), Pixel(t.GetComponent<MeshRenderer>().sharedMaterial)));
        // A road of another number (A7: the default style's image) leaves the signs of an A75 road as they are,
        // here a MultiLineString one (its signs keep the material they were built with).
        MultiTrack lMultiRoad = (MultiTrack)MapObject.CreateMapObject(SimpleJSON.JSON.Parse("{\"type\": \"MultiLineString\", \"coordinates\": [[[660300, 6449300], [660400, 6449300], [660500, 6449350]]]}"), lRoad.Data, lRoad.Data.Behaviour.WorldStyle);
        GameObject lA75 = lMultiRoad.CreateGameObject(lRoad.RefModule);
        GameObject lA7 = TrackBuilder.CreateTrack(lRoad, Style.CreateStyle(SimpleJSON.JSON.Parse("{\"track_middleObject\": \"A7\", \"track_middleObject_placement\": \"all\"}"), lRoad.Data, "a7"));
        Assert.Equal(MediaPixel("icone.png"), Pixel(lA7.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial));
        Assert.Equal(MediaPixel("a75.png"), Pixel(lA75.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial));
        UnityEngine.Object.Destroy(lA7);
        UnityEngine.Object.Destroy(lA75);

        // MultiLineString: joined parts make one track; a 220 m gap leaves the parts apart.
        MultiTrack lLakes = (MultiTrack)Node("/ete/pratiquer_ete/circuits/circuit_lacs").MapObject;
        MultiTrack lWoods = (MultiTrack)Node("/ete/pratiquer_ete/circuits/circuit_bois").MapObject;
        Assert.True(lLakes.Simulable);
        Assert.Equal(8, lLakes.Points.Length);
        Assert.False(lWoods.Simulable);
        Assert.Equal(2, lWoods.gameObject.transform.childCount);
        // Jumps are measured in metres: only the woods' gap is reported, no segment of the sample.
        Assert.Contains("Boucle des bois : la trace n'est pas continue", Kiosk.Log.ToString());
        Assert.DoesNotContain("Possible Issue with the track", Kiosk.Log.ToString());
        // Parts of two points each (straight pieces) are chained as well.
        MultiTrack lStraight = (MultiTrack)MapObject.CreateMapObject(SimpleJSON.JSON.Parse("{\"type\": \"MultiLineString\", \"coordinates\": [[[660300, 6449300], [660400, 6449300]], [[660500, 6449350], [660400, 6449300]]]}"), lLakes.Data, lLakes.Data.Behaviour.WorldStyle);
        Assert.True(lStraight.Simulable);
        Assert.Equal(3, lStraight.Points.Length);
    }

    [Fact]
    public void TheSelectorRunsAlongTheOpenHikeAndChairliftCablesWidenWithDistance()
    {
        Open("/ete/pratiquer_ete/randonnees/rando_puy");
        Track lPuy = (Track)Node("/ete/pratiquer_ete/randonnees/rando_puy").MapObject;
        Transform lSelector = GameObject.Find("Selector(Clone)").transform;
        Vector3 lFirst = lSelector.position;
        Kiosk.Wait(1);
        Assert.NotEqual(lFirst, lSelector.position);
        // On the polyline, raised by track_deltaHeight (2 m).
        float lNearest = Enumerable.Range(1, lPuy.Points.Length - 1).Min(i =>
        {
            Vector3 a = lPuy.Points[i - 1] + Vector3.up * 2 / 128f, b = lPuy.Points[i] + Vector3.up * 2 / 128f;
            float t = Mathf.Clamp01(Vector3.Dot(lSelector.position - a, b - a) / (b - a).sqrMagnitude);
            return Vector3.Distance(lSelector.position, a + (b - a) * t);
        });
        Assert.True(lNearest < 0.001f);

        Open("/");
        Open("/hiver/pratiquer_hiver/remontees_hiver");
        Track lLift = (Track)Node("/hiver/pratiquer_hiver/remontees_hiver/telesiege_sommet_hiver").MapObject;
        float lDist = lLift.Points.Min(p => (Cam.transform.position - p).sqrMagnitude);
        LineRenderer lLine = lLift.gameObject.transform.Find("LineLeft").GetComponent<LineRenderer>();
        Assert.Equal(Mathf.Clamp(lDist * 0.0005f, 0.005f, 0.1f), lLine.widthMultiplier, 5);
        Open("/");
        Assert.Null(GameObject.Find("Selector(Clone)"));
    }

    [Fact]
    public void ZonesAreCutIntoTheBuffersOfTheActiveTilesWithTheirColourAndSelection()
    {
        Zone lPeat = (Zone)Node("/ete/pratiquer_ete/espaces/zone_tourbiere").MapObject;
        Zone lForests = (Zone)Node("/ete/pratiquer_ete/espaces/zone_forets").MapObject;
        Assert.Single(lPeat.PointsList);
        Assert.Equal(2, lForests.PointsList.Count);
        ZoneModule lZones = BaseApplication.GetInstance().GetModules().OfType<ZoneModule>().Single();

        // Header of each active tile: (zone, first segment, segment count, colorIndex << 2 | state).
        int[][] Headers() => World.GetActiveTiles().SelectMany(t => Enumerable.Range(lZones.GetOffsetOf1stZoneInHeader(t), lZones.GetNbOfZonesToReadInHeader(t)))
            .Select(i => lZones.headersBuffer.Skip(i * 4).Take(4).ToArray()).ToArray();
        Open("/");
        Assert.Empty(Headers());

        Open("/ete/pratiquer_ete/espaces");
        int[][] lShown = Headers();
        Assert.Contains(lShown, h => h[3] == (1 << 2 | 2));   // zone_protegee, active
        Assert.Contains(lShown, h => h[3] == (2 << 2 | 2));   // zone_foret, active
        // The segments of a header lie inside its zone's box.
        foreach (int[] h in lShown)
        {
            Zone lZone = h[3] >> 2 == 1 ? lPeat : lForests;
            float[] lX = lZone.PointsList.SelectMany(r => r).Select(p => p.x).ToArray(), lZ = lZone.PointsList.SelectMany(r => r).Select(p => p.z).ToArray();
            for (int k = h[1] * 4; k < (h[1] + h[2]) * 4; k += 2)
            {
                Assert.InRange(lZones.dataBuffer[k], lX.Min() - 0.001f, lX.Max() + 0.001f);
                Assert.InRange(lZones.dataBuffer[k + 1], lZ.Min() - 0.001f, lZ.Max() + 0.001f);
            }
        }

        // Opened from its list, the peat bog is selected (state 1) and the forests stay active.
        Open("/ete/pratiquer_ete/espaces/zone_tourbiere");
        int[][] lSelected = Headers();
        Assert.Contains(lSelected, h => h[3] == (1 << 2 | 1));
        Assert.DoesNotContain(lSelected, h => h[3] == (1 << 2 | 2));

        // Select on the peat bog (the clicked zone, state 3) leaves the forests active, not selected.
        Open("/ete/pratiquer_ete/espaces");
        lZones.Select(Node("/ete/pratiquer_ete/espaces/zone_tourbiere"));
        World.ForceUpdateTile();
        Kiosk.Wait(2);
        lSelected = Headers();
        Assert.Contains(lSelected, h => h[3] == (1 << 2 | 3));
        Assert.Contains(lSelected, h => h[3] == (2 << 2 | 2));
        Assert.DoesNotContain(lSelected, h => h[3] == (2 << 2 | 1));
        Open("/");
    }

    [Fact]
    public void TheChapelObjStandsOnItsPointWithTheStyleTextureAndScale()
    {
        Open("/");
        Assert.Contains("map Chapelle Saint-Roch (", Kiosk.Run("screen"));   // always_display
        GameObject lChapel = Node("/ete/pratiquer_ete/decouvertes/chapelle").MapObject.gameObject;
        Near(BaseApplication.GetInstance().CoordSystem.GPSToWorld(new Vector3(660821, 0, 6449506)), lChapel.transform.position);
        Assert.Equal(new Vector3(0.2f, 0.2f, 0.2f), lChapel.transform.localScale);
        // 6 triangles of the pyramid in Media/chapelle.obj, one vertex per corner.
        Vector3[] lVertices = lChapel.GetComponent<MeshFilter>().mesh.vertices;
        Assert.Equal(File.ReadAllLines("Media/chapelle.obj").Count(l => l.StartsWith("f ")) * 3, lVertices.Length);
        Assert.Contains(new Vector3(0, 1, 0), lVertices);   // the pyramid's apex
        Material lMat = lChapel.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal("Unlit/Texture", lMat.shader.name);
        Assert.Equal(MediaPixel("chapelle_tex.png"), Pixel(lMat));
    }
}
