/*
 * Drives the shared kiosk the way a visitor would, using the Kiosk helpers: Home, Click and Open
 * change the screen, and the player's "screen" dump, scene objects and the menu manager's
 * CurrentUrl are then checked. Every test first goes Home, so no test depends on where another one
 * stopped. Some tests change process-wide state: the season, a style's private infos, data node
 * children, or the static ConfigurationManager instance. They put it back in finally blocks,
 * because all tests share one booted kiosk. Texts reduces the dump to its quoted strings, so an
 * assertion on "A|B" means B is the next text shown after A.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static Kiosk;

// The menus as a visitor uses them: home screen, season, tabs, lists, lift statuses, breadcrumbs, idle timeout.
[Collection("kiosk")]
public class MenuTests
{
    /// <summary>
    /// The cast throws if the application's menu manager is of another type; the tests only need it
    /// for CurrentUrl.
    /// </summary>
    static JalrobexMenuManager Mgr => (JalrobexMenuManager)BaseApplication.GetInstance().MenuMgr;

    // The texts on the screen in order, joined by "|".
    static string Texts() => string.Join("|", Regex.Matches(Kiosk.Run("screen"), "\"(.*)\"").Select(m => m.Groups[1].Value));

    /// <summary>
    /// Turns 0–255 channel values into Unity's 0–1 floats so they can be compared with component
    /// colours, e.g. Rgb(255, 220, 150) gives (1, 0.863, 0.588).
    /// </summary>
    static Color Rgb(float r, float g, float b) => new Color(r / 255f, g / 255f, b / 255f);

    /// <summary>
    /// Besides the visible home screen, checks two variants built on a second canvas instance, each
    /// undone in its own finally.
    /// </summary>
    [Fact]
    public void HomeScreenShowsTheMainStyleAndPartenairesTogglesTheCredits()
    {
        Home();
        string screen = Kiosk.Run("screen");
        Assert.Contains("Logo [4x4]", screen);
        Assert.Contains("VIP [4x4]", screen);
        // The credits picture only appears once Partenaires has been pressed.
        Assert.DoesNotContain("Credits", screen);
        Assert.Equal(Rgb(230, 120, 0), At("Accueil/Demarrer").GetComponent<Image>().color);
        Assert.Equal(Rgb(0, 90, 160), At("Accueil/Partenaires").GetComponent<Image>().color);
        Assert.Equal(Color.white, At("Accueil/Partenaires/Text").GetComponent<Text>().color);
        Assert.NotNull(At("BoutonsNavigation/HomeButton/Image").GetComponent<Image>().sprite);
        Assert.NotNull(At("BoutonsNavigation/BackButton/Image").GetComponent<Image>().sprite);
        // Joined by "|", this also checks that Séjourner comes directly after Pratiquer on screen.
        Assert.Contains("Pratiquer|Séjourner", Texts());
        // The home screen lies over the menu panel: its tabs can't be reached from there.
        Assert.Contains("covered by Fond", Click("Onglets/Sejourner", 0));

        // Partenaires is a toggle: the first press shows the credits and the second hides them
        // again.
        Click("Accueil/Partenaires");
        Assert.Contains("Credits [4x4]", Kiosk.Run("screen"));
        Click("Accueil/Partenaires");
        Assert.DoesNotContain("Credits", Kiosk.Run("screen"));

        // A main style without a partners image (set up on a second home screen) hides the button.
        FieldInfo infos = typeof(Style).GetField("mInfos", BindingFlags.NonPublic | BindingFlags.Instance);
        // The main style's own infos object is kept so the finally block can put it back for the
        // later tests.
        object own = infos.GetValue(Style.GetStyle("main"));
        // Every quoted "partenaire" token in styles.json becomes "-", so the entry taken with [1]
        // from the parsed root has no partners key.
        infos.SetValue(Style.GetStyle("main"), SimpleJSON.JSON.Parse(File.ReadAllText("Assets/StreamingAssets/config/styles.json").Replace("\"partenaire\"", "\"-\""))[1]);
        // A fresh canvas from Resources runs Setup against the altered style while the kiosk's own
        // canvas stays as booted.
        GameObject other = Object.Instantiate(Resources.Load<GameObject>("JalrobexCanvas"));
        try
        {
            // Setup is called explicitly so that it reads the altered style.
            other.GetComponent<JalrobexMenuManager>().Setup();
            Assert.False(other.transform.Find("Accueil/Partenaires").gameObject.activeSelf);
        }
        finally
        {
            infos.SetValue(Style.GetStyle("main"), own);
            // The clone has the same name as the kiosk's canvas, so At could find it. Destroy only
            // takes effect once frames run, which is why the wait follows.
            Object.Destroy(other);
            Kiosk.Wait(0.1f);
        }

        // Data without winter content (on a second home screen) takes the season toggle away; a language change still works.
        other = Object.Instantiate(Resources.Load<GameObject>("JalrobexCanvas"));
        // Both winter nodes of the shared DataManager are emptied for this check only.
        DataNode[] winter = { DataManager.GetInstance().GetNode("pratiquer_hiver"), DataManager.GetInstance().GetNode("sejourner_hiver") };
        // ToList copies each child list, so the children survive the Clear calls below.
        System.Collections.Generic.List<DataNode>[] children = winter.Select(n => n.Children.ToList()).ToArray();
        try
        {
            winter[0].Children.Clear();
            winter[1].Children.Clear();
            // The children are put back right after Setup: only Setup has to see the empty winter
            // data.
            other.GetComponent<JalrobexMenuManager>().Setup();
            winter[0].Children.AddRange(children[0]);
            winter[1].Children.AddRange(children[1]);
            Kiosk.Wait(0.1f);
            // With no winter content, Setup leaves the second home screen without a season toggle.
            Assert.Null(other.transform.Find("Accueil/SeasonToggle"));
            // The label is blanked first so the assertion can only pass if UpdateLanguage writes
            // it again.
            other.transform.Find("BoutonsNavigation/HomeButton/Text").GetComponent<Text>().text = "";
            other.GetComponent<JalrobexMenuManager>().UpdateLanguage();
            Assert.Equal("Accueil", other.transform.Find("BoutonsNavigation/HomeButton/Text").GetComponent<Text>().text);
            Kiosk.Wait(1);
        }
        finally
        {
            // Children are added back only where they are still empty, so a run that already
            // restored them does not get duplicates.
            for (int i = 0; i < 2; i++)
                if (winter[i].Children.Count == 0)
                    winter[i].Children.AddRange(children[i]);
            // The season is forced back to summer, whatever this variant may have switched.
            Season.saison = SeasonEnum.SUMMER;
            Object.Destroy(other);
            Kiosk.Wait(0.1f);
        }
    }

    [Fact]
    public void StartOpensThePracticeListAndEachTabKeepsItsOwnPanel()
    {
        Home();
        // Démarrer hides the home screen and opens the practice list in the default panel.
        Click("Accueil/Demarrer");
        Assert.False(At("Accueil").gameObject.activeSelf);
        Assert.Contains("Randonnées|Circuits|À DÉCOUVRIR|Espaces protégés", Texts());
        // À découvrir's height comes from its item style.
        Assert.Equal(150, ((RectTransform)At("DynamicZone/ScrollView/SimpleListMenu(Clone)/SquareMenuItem(Clone)")).rect.height, 1);
        // The first icon item is Randonnées, so its hikes are listed next.
        Click("DynamicZone/ScrollView/SimpleListMenu(Clone)/IconMenuItem(Clone)");
        Assert.Contains("Sentier de la cascade", Texts());

        // Séjourner has its own zone, DynamicZone_Sejourner; switching tabs hides the Pratiquer
        // zone instead of rebuilding it.
        Click("Onglets/Sejourner");
        Assert.False(At("DynamicZone").gameObject.activeSelf);
        Assert.Contains("Hébergements|Services", Texts());
        Click("DynamicZone_Sejourner/ScrollView/SimpleListMenu(Clone)/IconMenuItem(Clone)");
        Assert.Contains("Gîte du Puy|Saint-Exemple|Hôtel du Lac", Texts());

        // Back on Pratiquer, the hike list opened before is still there and the address is still
        // that list's.
        Click("Onglets/Pratiquer");
        Assert.False(At("DynamicZone_Sejourner").gameObject.activeSelf);
        Assert.Equal("/ete/pratiquer_ete/randonnees", Mgr.CurrentUrl);
        Assert.Contains("Sentier de la cascade", Texts());

        // The Séjourner panel likewise kept the accommodation list chosen earlier.
        Click("Onglets/Sejourner");
        Assert.Contains("Gîte du Puy", Texts());
        Home();
    }

    [Fact]
    public void SeasonToggleSwitchesToWinterAndStartThenOpensTheWinterList()
    {
        Home();
        // The toggle switches the process-wide season, so the finally block switches it back.
        Click("Accueil/SeasonToggle");
        try
        {
            Assert.Equal(SeasonEnum.WINTER, Season.saison);
            Assert.Equal(Rgb(99, 108, 118), At("Accueil/SeasonToggle/Hiver").GetComponent<Text>().color);
            Assert.Equal(Color.white, At("Accueil/SeasonToggle/Ete").GetComponent<Text>().color);
            Click("Accueil/Demarrer");
            // In winter, Démarrer leads to the winter practice root, an address that ends in "/".
            Assert.Equal("/hiver/pratiquer_hiver/", Mgr.CurrentUrl);
            Assert.Contains("Remontées", Texts());
        }
        finally
        {
            // Home returns to the home screen first, because the toggle is only reachable there.
            Home();
            Click("Accueil/SeasonToggle");
        }
        Assert.Equal(SeasonEnum.SUMMER, Season.saison);
    }

    [Fact]
    public void ListsSortAndGroupTheirItemsWithEveryItemTemplate()
    {
        Home();
        Open("/ete/pratiquer_ete/randonnees");
        // Each group heading comes before its items, and each hike is followed by its duration
        // text, in the order given here.
        Assert.Contains("Jusqu'à 2h|Sentier de la cascade|1h15|Entre 2h et 4h|Tour du Puy|2 h 30|Plusieurs jours|Crêtes en VTT|2 jours", Texts());
        Open("/ete/pratiquer_ete/circuits");
        Assert.Contains("Facile|Circuit des lacs|Saint-Exemple|Sportif|Boucle des bois|sportif", Texts());
        Open("/ete/pratiquer_ete/decouvertes");
        Assert.Contains("Parking du col|Patrimoine|Nature|Belvédère du Puy|Sources|Accès|Route d'accès", Texts());
        string screen = Kiosk.Run("screen");
        // The newline and spacing in each expected string tie an item template to the line that
        // follows it in the dump.
        foreach (string item in new[] { "TitleItem(Clone)\nui           Icon [4x4]", "ImageMenuItem(Clone)\nui           Image [4x4]", "VideoMenuItem(Clone)" })
            Assert.Contains(item, screen);
        // The video item is looked up to check that it loaded its file and started playing.
        VideoPlayer video = At("DynamicZone/ScrollView/SimpleListMenu(Clone)/VideoMenuItem(Clone)/Video").GetComponent<VideoPlayer>();
        Assert.EndsWith("moulin.mp4", video.url);
        Assert.True(video.isPlaying);
        Home();
    }

    [Fact]
    public void ALeafWithoutItsOwnScreenIsSelectedInItsList()
    {
        Home();
        Open("/ete/pratiquer_ete/decouvertes");
        // Also after a popup (Belvédère du Puy) is closed.
        Click("DynamicZone/ScrollView/SimpleListMenu(Clone)/SimpleMenuItem(Clone)#2");
        Kiosk.Run("tap 100 540");
        Kiosk.Wait(2);
        // The camera position is recorded so the test can show that selecting the leaf moves the
        // map.
        Vector3 camera = BaseApplication.GetInstance().CameraMgr.transform.position;
        Click("DynamicZone/ScrollView/SimpleListMenu(Clone)/SimpleMenuItem(Clone)");
        // The leaf gets its own address while its list stays on screen, with the item drawn in the
        // selected colour.
        Assert.Equal("/ete/pratiquer_ete/decouvertes/parking_col", Mgr.CurrentUrl);
        Assert.Equal(Rgb(255, 220, 150), At("DynamicZone/ScrollView/SimpleListMenu(Clone)/SimpleMenuItem(Clone)").GetComponent<Button>().colors.normalColor);
        Assert.NotEqual(camera, BaseApplication.GetInstance().CameraMgr.transform.position);
        Assert.Contains("Parking du col|Patrimoine", Texts());

        // The same in the Séjourner panel, once Toilettes publiques' popup is closed.
        Click("Onglets/Sejourner");
        Open("/ete/sejourner_ete/services");
        // Services is the second list in the Séjourner zone, hence the #2 suffix on the list.
        const string services = "DynamicZone_Sejourner/ScrollView/SimpleListMenu(Clone)#2/SimpleMenuItem(Clone)";
        Click(services);
        // A tap near the top right closes that popup before the leaf is selected.
        Kiosk.Run("tap 1800 100");
        Kiosk.Wait(2);
        camera = BaseApplication.GetInstance().CameraMgr.transform.position;
        Click(services + "#2");
        // The leaf's title line appears in the dump, and the camera has moved.
        Assert.Contains("Title \"Point d'eau\"", Kiosk.Run("screen"));
        Assert.NotEqual(camera, BaseApplication.GetInstance().CameraMgr.transform.position);
        // This closes the leaf's view again before returning home.
        Kiosk.Run("tap 1800 100");
        Home();

        // Straight from the home screen, which it hides.
        Open("/ete/pratiquer_ete/decouvertes/parking_col");
        // Opening the leaf address directly also hides the home screen.
        Assert.False(At("Accueil").gameObject.activeSelf);
        Assert.Contains("Parking du col|Patrimoine", Texts());

        // From another list, by an address ending in "/" (as Back makes them): that list's breadcrumb goes.
        Open("/ete/pratiquer_ete/randonnees");
        // The hike list's breadcrumb must exist first, or its absence later would prove nothing.
        Assert.NotNull(At("BreadcrumbZone/SimpleBreadcrumb(Clone)"));
        // An address with a trailing "/" still opens the leaf in its list and removes the previous
        // list's breadcrumb.
        Open("/ete/pratiquer_ete/decouvertes/parking_col/");
        Assert.Contains("Parking du col|Patrimoine", Texts());
        Assert.Null(At("BreadcrumbZone/SimpleBreadcrumb(Clone)"));
        Home();
    }

    [Fact]
    public void LiftListShowsTheStatusesOfTheLiftServerAndFiltersTheOpenOnes()
    {
        Home();
        // The lift list exists only in winter. The finally block restores summer even if an
        // assertion fails.
        Click("Accueil/SeasonToggle");
        try
        {
            Click("Accueil/Demarrer");
            // In the winter list the first icon item opens the lifts.
            Click("DynamicZone/ScrollView/SimpleListMenu(Clone)/IconMenuItem(Clone)");
            string screen = Kiosk.Run("screen");
            // After the lift's title there is an OpenClose node holding one or more indicators in
            // the given state, then the next SkiMenuItem.
            Assert.Matches("Télésiège du Sommet\"\nui +OpenClose\n(ui +OpenCloseIndicator\\(Clone\\) \\[Open\\]\n)+ui +SkiMenuItem", screen);
            Assert.Matches("Téléski de la Combe\"\nui +OpenClose\n(ui +OpenCloseIndicator\\(Clone\\) \\[Closed\\]\n)+ui +SkiMenuItem", screen);
            Assert.Matches("Tapis des débutants\"\nui +[A-Z]", screen);
            // The first lift, which is open, gets a green status image.
            Assert.Equal(Color.green, At("DynamicZone/ScrollView/OpenCloseListMenu(Clone)/SkiMenuItem(Clone)/OpenClose").GetComponent<Image>().color);

            // The breadcrumb's toggle keeps only the open lifts; pressing it again brings back all
            // three in their order.
            Click("BreadcrumbZone/OpenAllButton_Breadcrumb(Clone)/Toggle");
            string open = Texts();
            Assert.Contains("Télésiège du Sommet", open);
            Assert.DoesNotContain("Téléski de la Combe", open);
            Assert.DoesNotContain("Tapis des débutants", open);
            Click("BreadcrumbZone/OpenAllButton_Breadcrumb(Clone)/Toggle");
            Assert.Contains("Télésiège du Sommet|Téléski de la Combe|Tapis des débutants", Texts());
        }
        finally
        {
            Home();
            Click("Accueil/SeasonToggle");
        }
        // Once the lift list is left, its filter button is gone from the breadcrumb zone.
        Assert.Null(At("BreadcrumbZone/OpenAllButton_Breadcrumb(Clone)"));

        // A lift module set up before any other configuration call still reads the lift server.
        FieldInfo lInstance = typeof(ConfigurationManager).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static);
        // The booted configuration singleton is saved so the finally block can restore it.
        object lBoot = lInstance.GetValue(null);
        OpenCloseModule lModule = new GameObject("OpenCloseModule").AddComponent<OpenCloseModule>();
        try
        {
            // Clearing the static instance makes the module's Setup run as if no configuration
            // call had happened yet.
            lInstance.SetValue(null, null);
            // RunToEnd steps up to 3000 frames and fails unless Setup's coroutine completes.
            Kiosk.RunToEnd(lModule, lModule.Setup());
            Wait(1);
            // This passes only if the lift data was read and lists TS-SOMMET as open.
            Assert.True(lModule.GetInfoIfExists("TS-SOMMET", out bool lOpen) && lOpen);
        }
        finally
        {
            // The boot instance goes back so later tests read the same configuration as before.
            lInstance.SetValue(null, lBoot);
            Object.Destroy(lModule.gameObject);
        }
    }

    [Fact]
    public void BreadcrumbsBackAndHomeLeadBackUpTheTree()
    {
        Home();
        Open("/ete/pratiquer_ete/randonnees");
        // The first hike item opens its sheet, and the breadcrumb names the list it came from.
        Click("DynamicZone/ScrollView/SimpleListMenu(Clone)/RandoMenuItem(Clone)");
        Assert.Equal("/ete/pratiquer_ete/randonnees/rando_cascade", Mgr.CurrentUrl);
        Assert.NotNull(At("DynamicZone/ScrollView/FicheRando(Clone)"));
        Assert.Equal("Randonnées", At("BreadcrumbZone/SimpleBreadcrumb(Clone)/Title").GetComponent<Text>().text);
        // Back produces the list address with a trailing "/" and closes the sheet.
        Click("BoutonsNavigation/BackButton");
        Assert.Equal("/ete/pratiquer_ete/randonnees/", Mgr.CurrentUrl);
        Assert.Null(At("DynamicZone/ScrollView/FicheRando(Clone)"));

        Click("DynamicZone/ScrollView/SimpleListMenu(Clone)/RandoMenuItem(Clone)");
        // The breadcrumb leads to the same list, but its address has no trailing "/".
        Click("BreadcrumbZone/SimpleBreadcrumb(Clone)");
        Assert.Equal("/ete/pratiquer_ete/randonnees", Mgr.CurrentUrl);
        Assert.Null(At("DynamicZone/ScrollView/FicheRando(Clone)"));

        // Home shows the home screen again and removes the list from the dynamic zone.
        Click("BoutonsNavigation/HomeButton");
        Assert.True(At("Accueil").gameObject.activeSelf);
        Assert.Null(At("DynamicZone/ScrollView/SimpleListMenu(Clone)"));

        Open("/ete/pratiquer_ete/circuits");
        // Circuits use an icon breadcrumb, which shows the list title and an icon.
        Click("DynamicZone/ScrollView/SimpleListMenu(Clone)/CityMenuItem(Clone)");
        Assert.NotNull(At("DynamicZone/ScrollView/FicheCircuit(Clone)"));
        Assert.Contains("IconBreadcrumb(Clone)\nui       Title \"Circuits\"\nui       Icon [4x4]", Kiosk.Run("screen"));
        Click("BreadcrumbZone/IconBreadcrumb(Clone)");
        Assert.Equal("/ete/pratiquer_ete/circuits", Mgr.CurrentUrl);
        Assert.Null(At("DynamicZone/ScrollView/FicheCircuit(Clone)"));

        // Back from a list drops the last part of the address; from the season's first list it goes home.
        Click("BoutonsNavigation/BackButton");
        // From a list, Back drops the last address part, which here leaves the summer practice
        // root.
        Assert.Equal("/ete/pratiquer_ete/", Mgr.CurrentUrl);
        Assert.Contains("Randonnées|Circuits", Texts());
        // From that root, Back returns to "/" and shows the home screen.
        Click("BoutonsNavigation/BackButton");
        Assert.Equal("/", Mgr.CurrentUrl);
        Assert.True(At("Accueil").gameObject.activeSelf);
    }

    [Fact]
    public void IdleKioskReturnsHomeAfterTheConfiguredTimeout()
    {
        Home();
        Click("Accueil/Demarrer");
        // Click already waited 2 s. With a Timeout of 60, for example, 2 + 57 = 59 s is just under
        // the timeout, and the further 2 s bring it to 61.
        Kiosk.Wait(ConfigurationManager.Timeout - 3);
        Assert.False(At("Accueil").gameObject.activeSelf);
        Kiosk.Wait(2);
        Assert.Equal("/", Mgr.CurrentUrl);
        Assert.True(At("Accueil").gameObject.activeSelf);

        // Also when the home screen was left for the Séjourner panel only: a tap on the tourist office on the map.
        Match office = Regex.Match(Kiosk.Run("screen"), @"map Office de tourisme \((\d+), (\d+),");
        // The dump gives the map marker's coordinates; the tap lands 20 units further along y.
        Kiosk.Run($"tap {office.Groups[1].Value} {int.Parse(office.Groups[2].Value) + 20}");
        Kiosk.Wait(2);
        Assert.False(At("Accueil").gameObject.activeSelf);
        // The tap opened the office sheet in the Séjourner zone, and the home screen went away.
        Assert.NotNull(At("DynamicZone_Sejourner/ScrollView/FicheServiceBase(Clone)"));
        // Waiting one full Timeout with no input brings the home screen back.
        Kiosk.Wait(ConfigurationManager.Timeout);
        Assert.True(At("Accueil").gameObject.activeSelf);
    }
}
