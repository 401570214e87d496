using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("kiosk")]
public class BootTests
{
    [Fact]
    public void BootRegistersEveryModuleAndShowsTheHomeScreen()
    {
        var modules = BaseApplication.GetInstance().GetModules().Select(m => m.GetType().Name).ToList();
        Assert.Equal(new[] { "POIModule", "TrackModule", "ZoneModule", "Object3DModule", "LandmarkModule", "SimulationModule",
            "POVModule", "StatisticModule", "OpenCloseModule", "YouAreHerePOI", "CompassModule", "CamRotatorModule",
            "WebcamModule", "DownloadModule" }.OrderBy(n => n), modules.OrderBy(n => n));
        Assert.True(BaseApplication.GetInstance().WorldMng.IsReady());
        Assert.Null(GameObject.Find("LoadingCanvas(Clone)"));
        Assert.NotNull(GameObject.Find("Demarrer"));
        Assert.DoesNotContain("EXCEPTION", Kiosk.Log.ToString());
        string screen = Kiosk.Run("screen");
        Assert.Contains("Logo", screen);
        Assert.Contains("Pratiquer", screen);
    }
}
