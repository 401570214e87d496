/*
 * Drives the running kiosk through the visit's world features: landmark names that fade with zoom
 * and density, saved points of view, the hike simulation with its profile slider and statistics,
 * and the you-are-here marker. Tests navigate with Kiosk's Open, Click, Home and its screen, drag,
 * key and slide commands. They read internal state through reflection or public fields and return
 * to the home screen so the next test starts there. The Kiosk fixture passed to the constructor
 * supplies the root from which the saved-views file is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Kiosk;

// The visit's world jobs: town names, points of view, the simulation along a hike, statistics, you-are-here.
[Collection("kiosk")]
public class VisitTests
{
    /// <summary>
    /// The hike used by several tests: it opens the elevation profile and writes statistics lines
    /// under R001.
    /// </summary>
    const string Puy = "/ete/pratiquer_ete/randonnees/rando_puy";
    /// <summary>
    /// Prefix of the elevation profile's UI paths once the hike's page is open.
    /// </summary>
    const string Profil = "ProfilElevation(Clone)/";
    readonly Kiosk kiosk;

    public VisitTests(Kiosk kiosk)
    {
        this.kiosk = kiosk;
    }

    static CameraManager Cam => BaseApplication.GetInstance().CameraMgr;

    [Fact]
    public void TownNamesOfTheDepartmentShowOrHideByZoomAndDensity()
    {
        LandmarkModule module = GameObject.Find("LandmarkModule").GetComponent<LandmarkModule>();
        // mLandmarksByDpt is private: each entry groups one department's landmarks under its code.
        // Department 15 is expected to hold ten towns, with no Hors-Cantal entry.
        var groups = (KeyValuePair<string, Landmark[]>[])typeof(LandmarkModule).GetField("mLandmarksByDpt", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
        Landmark[] towns = Assert.Single(groups, g => g.Key == "15").Value;
        Assert.Equal(10, towns.Length);
        Assert.DoesNotContain(towns, t => t.landmarkName == "Hors-Cantal");
        Assert.NotNull(module.transform.Find("15/Names"));
        // A town counts as shown only when its alpha is exactly 1; hidden ones settle at -0.2, as
        // asserted below.
        string[] Shown() => towns.Where(t => t.alpha == 1f).Select(t => t.landmarkName).OrderBy(n => n).ToArray();
        try
        {
            Home();
            Assert.Equal(10, Shown().Length);
            // A lower density (the inspector's setting) hides towns near a more populous visible one, the
            // more so the farther the camera: from home, not from the closer view of a hike.
            module.density = 0.1f;
            Kiosk.Wait(2);
            Assert.Equal(new[] { "Crête-Longue", "Montjoie", "Prat-Bas", "Saint-Exemple" }, Shown());
            Assert.All(towns.Where(t => !Shown().Contains(t.landmarkName)), t => Assert.Equal(-0.2f, t.alpha));
            // Two fingers spread on the map zoom in: every town shows again.
            Kiosk.Run("pinch 1200 600 200 700");
            Kiosk.Wait(2);
            Assert.Equal(10, Shown().Length);
        }
        finally
        {
            // Restores density to 0.5 and the home view even if an assertion failed.
            module.density = 0.5f;
            Home();
        }
    }

    [Fact]
    public void SpaceSavesTheViewOfThePageNavigationUsesItAndDeleteDropsIt()
    {
        // Saved views are kept in pov/pov.txt beside the fixture's root, one line per page: the
        // URL, then the camera coordinates separated by spaces.
        string file = Path.Combine(Path.GetDirectoryName(kiosk.Root), "pov", "pov.txt");
        Home();
        Open(Puy);
        Vector3 byDefault = Cam.GetPos();
        Kiosk.Run("drag 900 500 1000 400");
        Kiosk.Wait(2);
        // Space saves the camera position for the open page; the drag before it must have moved
        // the camera more than 0.2 from the page's default.
        Kiosk.Run("key Space");
        Vector3 saved = Cam.GetPos();
        Assert.True(Vector3.Distance(saved, byDefault) > 0.2f);
        string line = Assert.Single(File.ReadAllLines(file));
        Assert.StartsWith(Puy + " ", line);
        // The field after the URL is the x coordinate, compared to three decimals.
        Assert.Equal(saved.x, float.Parse(line.Split(' ')[1]), 3);

        Home();
        Open(Puy);
        // The saved camera position is where the camera goes again, on a page as on the home screen.
        Assert.True(Vector3.Distance(saved, Cam.GetPos()) < 0.01f, Cam.GetPos() + " instead of " + saved);

        // Delete empties the file, so reopening the page returns the camera to its default view.
        Kiosk.Run("key Delete");
        Assert.Empty(File.ReadAllText(file));
        Home();
        Open(Puy);
        Assert.True(Vector3.Distance(byDefault, Cam.GetPos()) < 0.01f);
        Home();
        Kiosk.Run("drag 900 500 1000 400");
        Kiosk.Wait(2);
        Kiosk.Run("key Space");
        saved = Cam.GetPos();
        Home();
        Assert.True(Vector3.Distance(saved, Cam.GetPos()) < 0.01f, Cam.GetPos() + " instead of " + saved);
        // Deleting again leaves pov.txt empty for later tests.
        Kiosk.Run("key Delete");
        Home();
    }

    [Fact]
    public void TheSimulationWalksTheHikeWithTheCameraFollowing()
    {
        Home();
        // Counts the statistics lines written before the test, so only this test's lines are
        // compared later.
        int count = File.Exists(StatsFile) ? File.ReadAllLines(StatsFile).Length : 0;
        Open(Puy);
        SimulationModule sim = GameObject.Find("SimulationModule").GetComponent<SimulationModule>();
        Vector3[] track = ((Track)DataManager.GetInstance().GetNode(Puy).MapObject).Points;
        Evlarel.ShaderChart chart = GameObject.Find("ShaderChart").GetComponent<Evlarel.ShaderChart>();
        // The chart has one position per track point, and its last x is 1, so positions run along
        // the track from 0 to 1.
        Assert.Equal(track.Length, chart.m_Positions.Count);
        Assert.Equal(1f, chart.m_Positions.Last().x, 3);
        Vector3 before = Cam.GetPos();

        Click(Profil + "SimuMenu/Buttons/Demarrer");
        string screen = Kiosk.Run("screen");
        Assert.Contains("Text \"Pause\"", screen);
        Assert.Contains("Text \"Arrêter\"", screen);
        Assert.Contains("map Arrow3D(Clone)", screen);
        Assert.Matches("Altitude \"\\d+m\"", screen);
        Slider progress = GameObject.Find("Slider").GetComponent<Slider>();
        float from = progress.value;
        Vector3 walked = sim.walker.position;
        Kiosk.Wait(1);
        // Progress gained in one second at speed x1; the x2 check below expects exactly twice
        // this.
        float step = progress.value - from;
        Assert.True(Vector3.Distance(walked, sim.walker.position) > 0.3f);
        // The camera follows the walker, staying within 4 units of it.
        Assert.True(Vector3.Distance(Cam.GetPos(), sim.walker.position) < 4f);

        Assert.Contains("Text \"x 2\"", Click(Profil + "Speed/SpeedButton", 0) + Kiosk.Run("screen"));
        from = progress.value;
        Kiosk.Wait(1);
        Assert.Equal(2 * step, progress.value - from, 4);
        // Four more presses after x2 bring the label back to x1, so the button cycles through its
        // speeds.
        for (int i = 0; i < 4; i++)
        {
            Click(Profil + "Speed/SpeedButton", 0);
        }
        Assert.Contains("Text \"x 1\"", Kiosk.Run("screen"));

        Click(Profil + "SimuMenu/Buttons/Pause", 0);
        walked = sim.walker.position;
        Kiosk.Wait(1);
        // While paused the walker does not move; Reprendre sets it moving again within a second.
        Assert.Equal(walked, sim.walker.position);
        Click(Profil + "SimuMenu/Buttons/Reprendre", 1);
        Assert.NotEqual(walked, sim.walker.position);

        // Scrubbing the profile: the slider slid to its middle takes the walker half-way round.
        Kiosk.Run("slide JalrobexCanvas(Clone)/" + Profil + "Slider 0.5");
        Assert.True(Vector3.Distance(track[4], sim.walker.position) < 0.01f);

        Click(Profil + "SimuMenu/Buttons/Arreter");
        // Unity's == reports a destroyed Transform as equal to null, which is why this comparison
        // is used rather than Assert.Null.
        Assert.True(sim.walker == null);
        Assert.True(Vector3.Distance(before, Cam.GetPos()) < 0.01f);
        Assert.Contains("Text \"Démarrer\"", Kiosk.Run("screen"));
        // The consultation and the simulation are counted, once each.
        string[] lines = File.ReadAllLines(StatsFile).Skip(count).Select(l => l.Substring(l.IndexOf(';'))).ToArray();
        Assert.Equal(new[] { ";rando_puy;R001;" + Puy + ";consultation;Tour du Puy", ";rando_puy;R001;" + Puy + ";simulation;Tour du Puy" }, lines);

        // Another simulable track handed to the simulation while it runs, as a sheet opening in the other
        // panel does, ends this walk first: its walker goes and the camera comes back.
        Click(Profil + "SimuMenu/Buttons/Demarrer");
        Transform walker = sim.walker;
        DataNode lacs = DataManager.GetInstance().GetNode("/ete/pratiquer_ete/circuits/circuit_lacs");
        // UnsetTrack and SetTrack(Puy) afterwards give the module back the hike's track before
        // Home closes the profile.
        sim.SetTrack(lacs);
        Kiosk.Wait(2);
        Assert.True(walker == null);
        Assert.False(sim.isPlaying);
        Assert.True(Vector3.Distance(before, Cam.GetPos()) < 0.01f);
        sim.UnsetTrack(lacs);
        sim.SetTrack(DataManager.GetInstance().GetNode(Puy));
        Home();
        Assert.DoesNotContain("ProfilElevation", Kiosk.Run("screen"));
    }

    [Fact]
    public void StopDuringTheCameraAlignmentDoesNotRestartTheSimulation()
    {
        Home();
        Open(Puy);
        int count = File.ReadAllLines(StatsFile).Length;
        // Stop before the camera has aligned on the track start: the deferred second Play must not come.
        Click(Profil + "SimuMenu/Buttons/Demarrer", 0.3f);
        Click(Profil + "SimuMenu/Buttons/Arreter", 3);
        SimulationModule sim = GameObject.Find("SimulationModule").GetComponent<SimulationModule>();
        Assert.False(sim.isPlaying);
        Assert.True(sim.walker == null);
        Assert.Contains("Text \"Démarrer\"", Kiosk.Run("screen"));
        // Exactly one statistics line is added after the page opened, so the interrupted start is
        // not counted twice.
        Assert.Single(File.ReadAllLines(StatsFile).Skip(count));
        Home();
    }

    [Fact]
    public void YouAreHereStandsAtTheConfiguredCoordAndHomeLooksAtIt()
    {
        Home();
        Transform here = GameObject.Find("YouAreHerePOI").transform;
        // WorldToGPS of the marker's position must match the configured coordinate to the unit.
        Vector3 gps = BaseApplication.GetInstance().CoordSystem.WorldToGPS(new[] { here.position })[0];
        Assert.Equal(660501f, gps.x, 0);
        Assert.Equal(6449366f, gps.z, 0);
        Vector3 onScreen = Cam.GetCamera().WorldToScreenPoint(here.position);
        // On the home screen the marker projects within 5 pixels of the screen's centre at (960,
        // 540).
        Assert.True(Vector3.Distance(new Vector3(960f, 540f, onScreen.z), onScreen) < 5f, onScreen.ToString());
        Assert.Contains("map Here(Clone) (960, ", Kiosk.Run("screen"));
        Color[] image = ((Texture2D)here.GetComponentInChildren<MeshRenderer>().material.mainTexture).GetPixels();
        // The marker's texture holds the same pixels as the YouAreHere style's img.
        Assert.Equal(Style.GetStyle("YouAreHere").GetTexture2D("img").GetPixels(), image);
    }
}
