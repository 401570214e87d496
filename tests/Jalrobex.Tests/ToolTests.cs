/*
 * Exercises the kiosk's side jobs against the running application. DataManager and MediaManager
 * setup coroutines run on the app's MonoBehaviour, with their private singletons swapped out and
 * then restored. The tests also cover texture loading into RawImages, the language switch, the
 * lock mask and the landmark atlas tool. Each test edits files on disk (config.json, styles.json,
 * the per-language JSON caches, Media) and puts them back in a finally block, copying reference
 * files from the repository so later tests see the boot's state. The shared "kiosk" collection
 * makes xUnit run these tests one after another with the others that drive the same scene.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs beside the visitor's path: the data and media downloads, the language switch, the lock and the editor's
// landmark tool.
[Collection("kiosk")]
public class ToolTests
{
    /// <summary>
    /// Repository checkout: the reference copies of the cache and media files are copied back from
    /// here after a test changes the working copies.
    /// </summary>
    static readonly string Repo = Kiosk.RepoRoot();
    const string Config = "Assets/StreamingAssets/config/config.json";
    /// <summary>
    /// The single dated data file each language cache holds at boot; the tests check whether it
    /// survives or is replaced by a file named after today.
    /// </summary>
    const string Cached = "20250101_data_0.json";
    /// <summary>
    /// Index 0 is the French cache and index 1 the English one; the tests address them by these
    /// positions.
    /// </summary>
    static readonly string[] Caches = { "Assets/StreamingAssets/json-fr", "Assets/StreamingAssets/json-en" };

    // Runs a setup coroutine on the application's MonoBehaviour as JalrobexApp does, frames stepped, and
    // returns what it logged.
    static string RunSetup(IEnumerator setup)
    {
        // Only the log written after this offset is returned, so earlier tests' output never
        // reaches the assertions.
        int start = Kiosk.Log.Length;
        Kiosk.RunToEnd(BaseApplication.GetInstance(), setup);
        // Closes a loading overlay the setup left open, so it does not cover the screen the next
        // test clicks on.
        if (GameObject.Find("LoadingCanvas(Clone)") != null)
            LoadingManager.Close();
        Kiosk.Wait(1);
        return Kiosk.Log.ToString(start, Kiosk.Log.Length - start);
    }

    // ConfigurationManager, DataManager and MediaManager keep their singleton in a private static field that
    // no public call resets: the tests swap it to start fresh, as at boot, and put the boot's back.
    static object Swap(Type type, object instance)
    {
        // If the field is not found, GetField returns null and the next line throws, failing the
        // test at once.
        FieldInfo field = type.GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static);
        object old = field.GetValue(null);
        field.SetValue(null, instance);
        return old;
    }

    // DataManager.Setup on a fresh manager, with config.json re-read from the given text; the config, the
    // boot's managers, the styles (as MediaManager.Setup reloaded them at boot) and the data cache are put back.
    static void WithDataSetup(string config, Action<string, DataManager> check)
    {
        string original = File.ReadAllText(Config);
        File.WriteAllText(Config, config);
        // With both singletons null, the managers used by Setup are fresh ones that read the
        // rewritten config rather than the boot's.
        object bootConfig = Swap(typeof(ConfigurationManager), null);
        object bootData = Swap(typeof(DataManager), null);
        try
        {
            // The boot's DataManager is handed to the check so it can compare its node count with
            // what the fresh manager loaded.
            check(RunSetup(DataManager.GetInstance().Setup()), (DataManager)bootData);
        }
        finally
        {
            // Config text, singletons, styles and caches are restored even when a check throws, so
            // the next test starts from the boot's files and managers.
            File.WriteAllText(Config, original);
            Swap(typeof(ConfigurationManager), bootConfig);
            Swap(typeof(DataManager), bootData);
            Style.GetAllStyles();
            // Each cache is emptied and given back the repository's single file, undoing both
            // downloads of today's file and deletions made before the test.
            foreach (string dir in Caches)
            {
                foreach (string file in Directory.GetFiles(dir))
                    File.Delete(file);
                File.Copy(Path.Combine(Repo, dir, Cached), Path.Combine(dir, Cached));
            }
        }
    }

    /// <summary>
    /// Bare file names, so the assertions compare names without the directory.
    /// </summary>
    static string[] Files(string dir) => Directory.GetFiles(dir).Select(Path.GetFileName).ToArray();

    [Fact]
    public void DataSetupWithUpdateDownloadsTodaysFilesAndDropsOlderOnes()
    {
        // Downloaded files are named after the current local date, so this is the name Setup is
        // expected to write.
        string today = DateTime.Now.ToString("yyyyMMdd") + "_data_0.json";
        // The French cache starts empty, so Setup cannot reuse a cached file there.
        File.Delete(Path.Combine(Caches[0], Cached));
        // Turning "update" on makes each language download again. Each cache is then expected to
        // hold only today's file, with the repository's content, and the older file removed.
        WithDataSetup(File.ReadAllText(Config).Replace("\"update\": false", "\"update\": true"), (log, boot) =>
        {
            Assert.Contains("Download : http://127.0.0.1:8765/Assets/StreamingAssets/json-fr/" + Cached, log);
            Assert.DoesNotContain("ERROR", log);
            foreach (string dir in Caches)
            {
                Assert.Equal(new[] { today }, Files(dir));
                Assert.Equal(File.ReadAllText(Path.Combine(Repo, dir, Cached)), File.ReadAllText(Path.Combine(dir, today)));
            }
            // The same node count as the boot's manager shows that the downloaded data parses into
            // the full tree.
            Assert.Equal(boot.GetAllNode().Count, DataManager.GetInstance().GetAllNode().Count);
            Assert.NotNull(DataManager.GetInstance().GetNode("/ete"));
            // A second Setup reloads the same nodes.
            Assert.DoesNotContain("EXCEPTION", RunSetup(DataManager.GetInstance().Setup()));
            Assert.Equal(boot.GetAllNode().Count, DataManager.GetInstance().GetAllNode().Count);
        });
        // With update off, French keeps its cache; English, whose cache is empty, downloads and loads its data.
        File.Delete(Path.Combine(Caches[1], Cached));
        WithDataSetup(File.ReadAllText(Config), (log, boot) =>
        {
            Assert.Equal(new[] { Cached }, Files(Caches[0]));
            Assert.Equal(new[] { today }, Files(Caches[1]));
            Assert.Equal(boot.GetAllNode().Count, DataManager.GetInstance().GetAllNode().Count);
        });
    }

    [Fact]
    public void DataSetupKeepsAndLoadsTheCacheWhenADownloadFails()
    {
        // Update is on, but the French source points at a file the server lacks. Both caches are
        // then expected to keep their dated file, and the data still loads.
        string config = File.ReadAllText(Config).Replace("\"update\": false", "\"update\": true").Replace("json-fr/" + Cached, "json-fr/absent.json");
        WithDataSetup(config, (log, boot) =>
        {
            Assert.Contains("ERROR: erreur lors du chargement du fichier de données : HTTP/1.1 404", log);
            foreach (string dir in Caches)
                Assert.Equal(new[] { Cached }, Files(dir));
            Assert.Equal(boot.GetAllNode().Count, DataManager.GetInstance().GetAllNode().Count);
        });
    }

    [Fact]
    public void MediaSetupFetchesWhatMediaLacksAndRemovesFailures()
    {
        string styles = "Assets/StreamingAssets/config/styles.json";
        string original = File.ReadAllText(styles);
        // The new first entry names three images: one the server has, one it lacks, and one that
        // downloads but is not an image. Substring(1) drops the original's opening bracket, so the
        // new entry and the old ones form one array.
        File.WriteAllText(styles, "[ { \"ref\": \"fetched\", \"a\": \"http://127.0.0.1:8765/Assets/StreamingAssets/noData.png\", " +
            "\"b\": \"http://127.0.0.1:8765/Media/absent.png\", \"c\": \"http://127.0.0.1:8765/README.md?.png\" }," + original.TrimStart().Substring(1));
        // With the video removed, Setup tries to fetch it again; the log then reports the failed
        // download.
        File.Delete("Media/moulin.mp4");
        // These statics are not reset by swapping the singleton, so they are saved here and
        // restored by hand.
        bool bootSucceeded = MediaManager.downloadSucceded;
        Texture bootNoImage = MediaManager.NoImage;
        object bootMedia = Swap(typeof(MediaManager), null);
        try
        {
            string log = RunSetup(MediaManager.GetInstance().Setup());
            Assert.Contains("Issue when downloading : moulin.mp4", log);
            Assert.Contains("Error when convert", log);
            Assert.False(MediaManager.downloadSucceded);
            // Only the decodable image remains in Media; the missing one, the undecodable one and
            // the failed video are not there afterwards.
            Assert.Equal(new[] { "noData.png" }, new[] { "noData.png", "absent.png", "README.md?.png", "moulin.mp4" }.Where(f => File.Exists("Media/" + f)));
            // The saved file differs byte for byte from the served PNG yet decodes to the same
            // size, so what was fetched is stored re-encoded rather than as a raw copy.
            Assert.NotEqual(File.ReadAllBytes(Path.Combine(Repo, "Assets/StreamingAssets/noData.png")), File.ReadAllBytes("Media/noData.png"));
            Texture2D fetched = MediaManager.GetInstance().GetTexture("noData");
            Texture2D served = new Texture2D(2, 2);
            served.LoadImage(File.ReadAllBytes(Path.Combine(Repo, "Assets/StreamingAssets/noData.png")));
            Assert.Equal((served.width, served.height), (fetched.width, fetched.height));
        }
        finally
        {
            File.WriteAllText(styles, original);
            Style.GetAllStyles();
            File.Copy(Path.Combine(Repo, "Media/moulin.mp4"), "Media/moulin.mp4", true);
            File.Delete("Media/noData.png");
            Swap(typeof(MediaManager), bootMedia);
            MediaManager.downloadSucceded = bootSucceeded;
            MediaManager.NoImage = bootNoImage;
        }
    }

    [Fact]
    public void LoadTextureAsyncFillsARawImageAndGivesNoImageForWhatDoesNotDecode()
    {
        RawImage photo = new GameObject("Photo").AddComponent<RawImage>();
        RawImage wrong = new GameObject("Wrong").AddComponent<RawImage>();
        try
        {
            // The target size is 400 by 300. The rect must match it exactly on one axis and cover
            // it on the other, keeping the texture's ratio; for example, a 2:1 image gives 600 by
            // 300.
            RunSetup(MediaManager.GetInstance().LoadTextureAsync("http://media.example/x/puy_1.png", photo, new Vector2(400, 300)));
            Texture2D puy = MediaManager.GetInstance().GetTexture("puy_1");
            Assert.Equal((puy.width, puy.height), (photo.texture.width, photo.texture.height));
            Rect rect = photo.rectTransform.rect;
            Assert.True((rect.width == 400 && rect.height >= 300) || (rect.height == 300 && rect.width >= 400));
            Assert.Equal((float)puy.width / puy.height, rect.width / rect.height, 1);
            // A text file does not decode as an image, so the RawImage gets the shared NoImage
            // texture and the log reports the format with a file URL.
            string log = RunSetup(MediaManager.GetInstance().LoadTextureAsync("landmark_15.txt", wrong, Vector2.zero));
            Assert.Same(MediaManager.NoImage, wrong.texture);
            Assert.Contains("Wrong format :file:///", log);
        }
        finally
        {
            MediaManager.GetInstance().Reset();
            // Destroy takes effect at the end of the frame, so the short wait lets both test
            // objects go before the next test.
            UnityEngine.Object.Destroy(photo.gameObject);
            UnityEngine.Object.Destroy(wrong.gameObject);
            Kiosk.Wait(0.1f);
        }
    }

    [Fact]
    public void EnglishButtonShowsTheEnglishTextsAndDataAndAnUnlistedLanguageChangesNothing()
    {
        Kiosk.Open("/");
        try
        {
            // Switch to English, then ask for "de": the screen must still show English texts, so
            // an unlisted code leaves the language as it was.
            Kiosk.Click("Accueil/English", 0);
            LanguageManager.GetInstance().SetLanguage("de");
            Kiosk.Wait(1);
            string home = Kiosk.Run("screen");
            Assert.Contains("Text \"Start\"", home);
            Assert.Contains("Ete \"Summer\"", home);
            Assert.Contains("Text \"Home\"", home);
            // The list reached from the start button must show item names from the English data
            // too.
            Kiosk.Click("Accueil/Demarrer", 3);
            Assert.Contains("ItemName \"Hiking\"", Kiosk.Run("screen"));
        }
        finally
        {
            // French is restored even if an assertion failed; the check after the block confirms
            // the French label came back.
            LanguageManager.GetInstance().SetLanguage("fr");
            Kiosk.Wait(1);
        }
        Assert.Contains("Text \"Démarrer\"", Kiosk.Run("screen"));
    }

    [Fact]
    public void LockAllFreezesTheNavigationUntilUnlockAll()
    {
        MenuManager menu = BaseApplication.GetInstance().MenuMgr;
        Kiosk.Open("/");
        Kiosk.Click("Accueil/Demarrer");
        try
        {
            // Under LockAll, the tabs and the home button stop being interactable, and list items
            // are covered by the LockMask.
            menu.LockAll();
            Assert.Contains("LockMask", Kiosk.Run("screen"));
            Assert.Contains("no active, interactable", Kiosk.Click("Onglets/Sejourner", 0));
            Assert.Contains("no active, interactable", Kiosk.Click("BoutonsNavigation/HomeButton", 0));
            Assert.Contains("covered by LockMask", Kiosk.Click("DynamicZone/ScrollView/SimpleListMenu(Clone)/IconMenuItem(Clone)", 0));
        }
        finally
        {
            // UnlockAll runs in finally, so a failed assertion does not leave the kiosk frozen for
            // later tests.
            menu.UnlockAll();
        }
        Assert.DoesNotContain("LockMask", Kiosk.Run("screen"));
        // Navigation works again: the home button brings back the start button.
        Kiosk.Click("BoutonsNavigation/HomeButton");
        Assert.NotNull(GameObject.Find("Demarrer"));
    }

    [Fact]
    public void LandmarkToolPacksTownImagesIntoAnAtlasAndItsIndex()
    {
        // Absolute input and output folders the tool uses; the test creates the inputs and reads
        // the outputs there.
        string images = "E:\\Pritetro\\PritetroBase\\landmarks_all", pack = "E:\\Pritetro\\PritetroBase\\landmarks_pack\\";
        string json = "Assets/StreamingAssets/json/landmarks_france.json";
        // Three towns of department 15 and one of 43, each a single-colour 900×20 image, so their
        // places in the atlas can be read back by pixel colour.
        string[] towns = { "15001", "15002", "15003", "43001" };
        Color[] colors = { Color.red, Color.green, Color.blue, Color.white };
        Directory.CreateDirectory(images);
        Directory.CreateDirectory(Path.GetDirectoryName(json));
        for (int k = 0; k < towns.Length; k++)
        {
            Texture2D name = new Texture2D(900, 20);
            name.SetPixels(Enumerable.Repeat(colors[k], 900 * 20).ToArray());
            File.WriteAllBytes(Path.Combine(images, towns[k] + ".png"), name.EncodeToPNG());
        }
        // 15009 has no picture: it is left out of the atlas and its index.
        File.WriteAllText(json, "[" + string.Join(",", towns.Append("15009").Select(t => "{\"id_commune\": \"" + t + "\", \"id_departement\": \"" + t.Substring(0, 2) +
            "\", \"id_region\": \"84\", \"picture\": \"" + t + ".png\"}")) + "]");
        // Building the scene starts the GenerateImageLandmark tool; the one-second wait below lets
        // it write its files.
        Program.BuildLandmarkScene();
        GameObject tool = GameObject.Find("GenerateImageLandmark");
        try
        {
            Kiosk.Wait(1);
            // Each index starts with the atlas size, then one id_x_y_w_h line per image. Two
            // 900-wide names fit a 2048 row (1800); a third would reach 2700, so it wraps to y 20.
            Assert.Equal(new[] { "2048", "15001_0_0_900_20", "15002_900_0_900_20", "15003_0_20_900_20" }, File.ReadAllLines(pack + "15_tex.txt"));
            Assert.Equal(new[] { "2048", "43001_0_0_900_20" }, File.ReadAllLines(pack + "43_tex.txt"));
            Texture2D atlas = new Texture2D(2, 2);
            atlas.LoadImage(File.ReadAllBytes(pack + "landmarkNames_15.png"));
            Assert.Equal((2048, 2048), (atlas.width, atlas.height));
            // (950, 10) lies in the second name of the first row, and (10, 30) in the third name
            // on the next row.
            Assert.Equal(Color.green, atlas.GetPixel(950, 10));
            Assert.Equal(Color.blue, atlas.GetPixel(10, 30));
        }
        finally
        {
            UnityEngine.Object.Destroy(tool);
            Kiosk.Wait(0.1f);
            Directory.Delete(images, true);
            Directory.Delete(Path.GetDirectoryName(json), true);
            foreach (string file in Directory.GetFiles(".", "E:*"))
                File.Delete(file);
        }
    }
}
