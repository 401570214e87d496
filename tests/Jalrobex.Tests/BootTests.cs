/*
 * Checks the kiosk's startup through the shared "kiosk" fixture. Both name lists are sorted, so
 * exactly these fourteen modules must be registered, in any order. The world manager must be
 * ready. The boot log must show the download module finishing and contain no "EXCEPTION". The
 * captured boot screen must show no LoadingCanvas, but must show the Logo and Demarrer UI entries
 * and Pratiquer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("kiosk")]
public class BootTests
{
    readonly Kiosk kiosk;

    public BootTests(Kiosk kiosk) => this.kiosk = kiosk;

    [Fact]
    public void BootRegistersEveryModuleAndShowsTheHomeScreen()
    {
        var modules = BaseApplication.GetInstance().GetModules().Select(m => m.GetType().Name).ToList();
        Assert.Equal(new[] { "POIModule", "TrackModule", "ZoneModule", "Object3DModule", "LandmarkModule", "SimulationModule",
            "POVModule", "StatisticModule", "OpenCloseModule", "YouAreHerePOI", "CompassModule", "CamRotatorModule",
            "WebcamModule", "DownloadModule" }.OrderBy(n => n), modules.OrderBy(n => n));
        Assert.True(BaseApplication.GetInstance().WorldMng.IsReady());
        Assert.Contains("DlModule done in", kiosk.BootLog);
        Assert.DoesNotContain("EXCEPTION", kiosk.BootLog);
        Assert.DoesNotContain("LoadingCanvas", kiosk.BootScreen);
        Assert.Contains("ui     Logo", kiosk.BootScreen);
        Assert.Contains("ui     Demarrer", kiosk.BootScreen);
        Assert.Contains("Pratiquer", kiosk.BootScreen);
    }
}
