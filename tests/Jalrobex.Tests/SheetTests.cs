/*
 * Checks the content sheets, popups and download panel by opening nodes the way a visitor does and
 * reading the player's screen dump, scene components and log. Open goes through "/" and Démarrer,
 * plus an optional tab, before navigating, so each sheet loads in the zone of its panel. ReadQR
 * decodes a displayed QR sprite with ZXing to compare its payload with a link or id. Some tests
 * keep a texture or render texture and afterwards compare it with null to show that closing freed
 * it. The mail test stops and restarts the local mail server, and Send steps frames until the
 * panel's final window appears.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using static Kiosk;

// The sheets (hike, circuit, service), the image, video and webcam popups, and the download panel.
[Collection("kiosk")]
public class SheetTests
{
    // Home, then Start (or the Séjourner tab) as the visitor does, then to the node by its url.
    static string Open(string url, string tab = null)
    {
        // Kiosk.Open is qualified because this class's own Open hides it. Going through "/" and
        // Démarrer puts the kiosk in a known state first.
        Kiosk.Open("/");
        Click("Accueil/Demarrer");
        if (tab != null)
            Click("Onglets/" + tab);
        Kiosk.Open(url);
        return Kiosk.Run("screen");
    }

    /// <summary>
    /// Throws if the path does not exist, so a missing element fails the test here.
    /// </summary>
    static T Find<T>(string path) where T : Component => At(path).GetComponent<T>();

    // What a phone reads from a QR sprite.
    static string ReadQR(Sprite sprite)
    {
        // The texture must be readable for GetPixels.
        Color[] pixels = sprite.texture.GetPixels();
        // Channels run from 0 to 1, so their sum runs from 0 to 3, and 85 times it gives 0 to 255:
        // white becomes 255 and black 0.
        byte[] luminance = pixels.Select(c => (byte)((c.r + c.g + c.b) * 85)).ToArray();
        var bitmap = new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(luminance, sprite.texture.width, sprite.texture.height, RGBLuminanceSource.BitmapFormat.Gray8)));
        // PURE_BARCODE tells the reader that the image holds only the code, with no surrounding
        // picture.
        return new QRCodeReader().decode(bitmap, new Dictionary<DecodeHintType, object> { { DecodeHintType.PURE_BARCODE, true } }).Text;
    }

    // A marker on the map: hidden ones are scaled to nothing.
    static bool Shown(string id) => DataManager.GetInstance().GetNode(id).MapObject.gameObject.transform.localScale.x > 0;

    [Fact]
    public void HikeSheetShowsItsBlocsGalleryProfileAndDownloadPanel()
    {
        // The log position is taken so that only lines printed by this test are searched for
        // EXCEPTION at the end.
        int logStart = Kiosk.Log.Length;
        string screen = Open("/ete/pratiquer_ete/randonnees/rando_puy");
        foreach (string line in new[] { "Title \"Tour du Puy\"", "BalisageText \"200 m\"", "CompleteText \"Balisage jaune\"",
            "Text \"Moyenne\"", "Text \"Boucle\"", "DistanceContent \"2,2<size=40>km</size>\"", "TimeContent \"2 h 30\"",
            "DescriptionText \"Boucle autour du puy.\"", "Text \"Parking du col\"", "Text \"Saint-Exemple\"", "Text \"Topo 12\"",
            "Text \"Famille\"", "Text \"Panorama\"", "ProfilElevation(Clone)", "Text \"Démarrer\"", "MailButton" })
        {
            Assert.Contains(line, screen);
        }
        // This hike has no cycling entry, so that block is not built.
        Assert.DoesNotContain("TypeCyclo_ImageAndTextEntry", screen);
        const string sheet = "DynamicZone/ScrollView/FicheRando(Clone)/";
        // Skip(1) drops the first Image found, leaving the four difficulty marks.
        Image[] notes = GameObject.Find("FicheRando(Clone)").transform.Find("FirstLine/DifficultyBloc/Items").GetComponentsInChildren<Image>().Skip(1).ToArray();
        Assert.Equal(4, notes.Length);
        // The first two marks share one sprite and the last two share another.
        Assert.True(notes[0].sprite == notes[1].sprite && notes[1].sprite != notes[2].sprite && notes[2].sprite == notes[3].sprite);
        Assert.Equal(6, Find<RawImage>(sheet + "ImageViewer/Image").texture.height);
        // Two Next presses move the viewer from the first picture to the video entry.
        Click(sheet + "ImageViewer/Next", 0);
        Click(sheet + "ImageViewer/Next", 0);
        Assert.EndsWith("puy.mp4", Find<UIVideoPlayer>(sheet + "ImageViewer/Video").Player.url);
        // With a viewer in use, the separate Photo element stays hidden.
        Assert.False(Find<RawImage>(sheet + "Photo").gameObject.activeSelf);

        // One photo, no simulation, no links: the photo alone, no profile, no download panel.
        screen = Open("/ete/pratiquer_ete/randonnees/rando_cascade");
        Assert.Contains("Text \"Idéal en famille\"", screen);
        Assert.Contains("TimeContent \"1h15\"", screen);
        Assert.DoesNotContain("ImageViewer", screen);
        Assert.DoesNotContain("ProfilElevation(Clone)", screen);
        Assert.DoesNotContain("DownloadModule(Clone)", screen);
        // With a single photo, the Photo element is shown at a preferred width of 500.
        Assert.Equal(500, Find<LayoutElement>("DynamicZone/ScrollView/FicheRando(Clone)/Photo").preferredWidth);
        Assert.DoesNotContain("EXCEPTION", Kiosk.Log.ToString(logStart, Kiosk.Log.Length - logStart));
    }

    [Fact]
    public void CircuitSheetListsItsPointsWhichOpenAsPopups()
    {
        string screen = Open("/ete/pratiquer_ete/circuits/circuit_lacs");
        Assert.Contains("Title \"Circuit des lacs\"", screen);
        Assert.Contains("Title \"Terrain dominant\"", screen);
        Assert.Contains("Text \"Chemin\"", screen);
        Assert.Contains("ItemName \"Lac du Haut\"", screen);
        Assert.Contains("VideoMenuItem(Clone)", screen);
        // The circuit's points have visible markers, meaning their scale is above zero.
        Assert.True(Shown("poi_lac_haut") && Shown("poi_moulin"));

        // The points close the sheet, below the panel: the visitor scrolls the sheet up first.
        Kiosk.Run("drag 250 300 250 900");
        // The drag has scrolled the points into view, so the first one can be clicked and its
        // popup opened.
        Click("DynamicZone/ScrollView/FicheCircuit(Clone)/POIContent/SimpleMenuItem(Clone)", 1);
        screen = Kiosk.Run("screen");
        Assert.Contains("ImageAndTextPopup(Clone)", screen);
        Assert.Contains("Title \"Lac du Haut\"", screen);
        Assert.Contains("Text \"Lac de montagne.\"", screen);
        // The popup shows the point's picture, 8 pixels wide here, in a background 600 high.
        Assert.Equal(8, Find<Image>("ImageAndTextPopup(Clone)/Background/Image").sprite.texture.width);
        Assert.Equal(600, Find<RectTransform>("ImageAndTextPopup(Clone)/Background").sizeDelta.y, 0);
        // A tap at the left edge closes the popup and leaves the circuit sheet open.
        Kiosk.Run("tap 100 540");
        Kiosk.Wait(1);
        Assert.DoesNotContain("ImageAndTextPopup", Kiosk.Run("screen"));
        Assert.Contains("FicheCircuit(Clone)", Kiosk.Run("screen"));

        // Kept to test after the sheet is replaced. Unity's == null is true for a destroyed
        // object, which a plain null check would not detect.
        Texture video = Find<RawImage>("DynamicZone/ScrollView/FicheCircuit(Clone)/POIContent/VideoMenuItem(Clone)/Video").texture;

        // A balisage without colour and a label given twice: the whole sheet, the label once.
        screen = Open("/ete/pratiquer_ete/circuits/circuit_bois");
        Assert.Contains("CompleteText \"Balisage bleu\"", screen);
        // The label given twice appears only once.
        Assert.Single(Regex.Matches(screen, "Text \"Famille\""));
        // The closed sheet's video entry took its render texture with it.
        Assert.True(video == null);
    }

    [Fact]
    public void VideoPopupPlaysTheVideoUntilClosed()
    {
        Open("/ete/pratiquer_ete/circuits/circuit_lacs");
        // Navigating to the point's address opens the video popup directly.
        BaseApplication.GetInstance().MenuMgr.NavigateTo("/ete/pratiquer_ete/circuits/circuit_lacs/poi_moulin");
        Kiosk.Wait(1);
        VideoPlayer player = Find<UIVideoPlayer>("VideoPopup(Clone)/Player").Player;
        Assert.EndsWith("moulin.mp4", player.url);
        Assert.True(player.isPlaying);
        Assert.NotNull(Find<RawImage>("VideoPopup(Clone)/Player").texture);
        // The video covers the middle of the close button: a tap beside it closes the popup.
        Assert.Contains("covered by Player", Kiosk.Run("click JalrobexCanvas(Clone)/VideoPopup(Clone)/HiddenCloseButton"));
        // A tap outside the popup closes it, as the hidden close button is covered.
        Kiosk.Run("tap 100 540");
        Kiosk.Wait(1);
        Assert.DoesNotContain("VideoPopup", Kiosk.Run("screen"));
    }

    [Fact]
    public void ServiceSheetShowsContactLanguagesPaymentsBlocsLabelsAndQRCode()
    {
        // The Séjourner tab makes the sheet load in DynamicZone_Sejourner, which the path below
        // uses.
        string screen = Open("/ete/sejourner_ete/hebergements/hotel_lac", "Sejourner");
        foreach (string line in new[] { "nom \"Hôtel du Lac\"", "type \"Hôtel **\"", "Text \"1 rue du Lac, 15000 Saint-Exemple\"",
            "Text \"contact@hotel.example\"", "Text \"04 00 00 00 01\"", "francais [langue_francais]", "anglais [langue_anglais]",
            "payment \"● Carte bancaire\"", "Text \"Toute l'année\"", "Text \"Dès 80 €\"", "Text \"Parking gratuit\"",
            "Text \"● Wifi\"", "Text \"● Petit-déjeuner\"", "Text \"Qualité Tourisme\"", "Text \"Accueil Vélo\"" })
        {
            Assert.Contains(line, screen);
        }
        const string sheet = "DynamicZone_Sejourner/ScrollView/FicheServiceBase(Clone)/";
        // The rating row holds two children for this hotel.
        Assert.Equal(2, GameObject.Find("FicheServiceBase(Clone)").transform.Find("TitleLine/typeLine/notation").childCount);
        // The QR code encodes the establishment's id.
        Assert.Equal("HOT-0001", ReadQR(Find<Image>(sheet + "QRCodeCompanion/BackQR/QR").sprite));

        // Few data: the empty blocs and the QR code are hidden.
        screen = Open("/ete/sejourner_ete/hebergements/gite_puy", "Sejourner");
        // The sparse lodge still shows its phone number, while the blocks without data are left
        // out.
        Assert.Contains("Text \"04 00 00 00 02\"", screen);
        foreach (string hidden in new[] { "QRCodeCompanion", "AddressLine", "LanguesBloc", "Ouverture_", "Equipment_", "ImageAndTextGridBloc" })
        {
            Assert.DoesNotContain(hidden, screen);
        }

        // A label given by its plain style name, as on the hike sheets.
        Assert.Contains("Text \"Qualité Tourisme\"", Open("/ete/sejourner_ete/services/office_tourisme", "Sejourner"));
    }

    [Fact]
    public void WebcamsButtonShowsTheMarkersAndAWebcamOpensFullScreen()
    {
        // The summer practice list is opened so the map and its Webcams button are on screen.
        Open("/ete/pratiquer_ete");
        Assert.False(Shown("cam_col"));
        // The button shows the webcam markers and switches to its "on" sprite.
        Click("Webcams", 1);
        Assert.True(Shown("cam_col"));
        Assert.Equal("BackgroundWebcam_on", Find<Image>("Webcams").sprite.name);

        Kiosk.Open("/legend/webcams/cam_col");
        string screen = Kiosk.Run("screen");
        Assert.Contains("Title \"Webcam du col\"", screen);
        Assert.Contains("Pano [webcam_col]", screen);
        Assert.Equal(new Vector2(1024, 576), Find<RectTransform>("WebcamPopup(Clone)/Frame").sizeDelta);
        // The panorama is four times the frame height wide: 576 × 4 = 2304 in the window, then
        // 1080 × 4 = 4320 in full screen.
        Assert.Equal(576 * 4, Find<RectTransform>("WebcamPopup(Clone)/Frame/Mask/Pano").sizeDelta.x, 1);
        Click("WebcamPopup(Clone)/Frame/FullScreen", 1);
        Assert.Equal(new Vector2(1920, 1080), Find<RectTransform>("WebcamPopup(Clone)/Frame").sizeDelta);
        Assert.Equal(1080 * 4, Find<RectTransform>("WebcamPopup(Clone)/Frame/Mask/Pano").sizeDelta.x, 1);
        Assert.Equal(1080, Find<RectTransform>("WebcamPopup(Clone)/Frame/Mask/Pano").rect.height, 1);
        // Kept to test after closing: the == null check is true once the popup has destroyed its
        // texture.
        Texture2D pano = Find<Image>("WebcamPopup(Clone)/Frame/Mask/Pano").sprite.texture;
        // Back to the window, then a tap outside the frame closes the popup and releases its picture.
        Click("WebcamPopup(Clone)/Frame/FullScreen", 1);
        Kiosk.Run("tap 100 540");
        Kiosk.Wait(1);
        Assert.DoesNotContain("WebcamPopup", Kiosk.Run("screen"));
        Assert.True(pano == null);

        // A webcam whose server has no picture: the popup opens without one, and closes.
        int logStart = Kiosk.Log.Length;
        // The popup is built directly, outside navigation, to feed it a node that the data does
        // not contain.
        IMenu popup = (IMenu)Utils.CreateObjectWithInterface("WebcamPopup", typeof(IMenu), out GameObject _);
        // The url points at the local file server, which answers 404 when the file does not exist.
        popup.Init(new DataNode("cam_lac", "/legend/webcams/cam_lac", SimpleJSON.JSON.Parse(
            "{\"content\": {\"url\": \"http://127.0.0.1:8765/stubs/WebcamServer/webcam_lac.png\"}}"), "Webcam du lac"), null);
        Kiosk.Wait(1);
        Assert.Contains("Title \"Webcam du lac\"", Kiosk.Run("screen"));
        Kiosk.Run("tap 100 540");
        Kiosk.Wait(1);
        Assert.DoesNotContain("WebcamPopup", Kiosk.Run("screen"));
        // A picture that fails to load must not put an exception in the log.
        Assert.DoesNotContain("EXCEPTION", Kiosk.Log.ToString(logStart, Kiosk.Log.Length - logStart));

        // A second press hides the webcam markers again.
        Click("Webcams", 1);
        Assert.False(Shown("cam_col"));
    }

    [Fact]
    public void DownloadPanelShowsTheLinksQRCodesAndSendsThemByMail()
    {
        const string panel = "DownloadModule(Clone)/";
        Open("/ete/pratiquer_ete/randonnees/rando_puy");
        // MailButton opens the window with the PDF and GPX QR codes, both on the local server.
        Click(panel + "MailButton", 0);
        Assert.Equal("http://127.0.0.1:8765/pdf/R001.pdf", ReadQR(Find<Image>("DownloadModule(Clone)/QRCodeAndButton_Window/PDFBloc/QR").sprite));
        Assert.Equal("http://127.0.0.1:8765/gpx/R001.gpx", ReadQR(Find<Image>("DownloadModule(Clone)/QRCodeAndButton_Window/GPXBloc/QR").sprite));
        // FirstValidation brings up the confirmation text; Send then confirms.
        Click(panel + "QRCodeAndButton_Window/FirstValidation", 0);
        Assert.Contains("ValidateText \"Envoyer les liens à l'office ?\"", Kiosk.Run("screen"));
        Assert.Contains("Text \"Envoyé\"", Send());
        // The mail server got the mail as sent (its body quoted-printable).
        string mail = File.ReadAllText(Assert.Single(Directory.GetFiles("Mails")));
        // The saved mail is checked for its recipient, its subject and the two links.
        Assert.Contains("To: office@kiosk.example", mail);
        Assert.Contains("Subject: Tour du Puy", mail);
        // Removing "=\r\n" soft breaks and turning "=0A" into a newline undoes the
        // quoted-printable encoding for this check.
        Assert.EndsWith("http://127.0.0.1:8765/pdf/R001.pdf\nhttp://127.0.0.1:8765/gpx/R001.gpx", Regex.Replace(mail, "=\r\n", "").Replace("=0A", "\n").TrimEnd());
        // The send counts as a mail in the statistics, whatever its result.
        Assert.EndsWith(";/ete/pratiquer_ete/randonnees/rando_puy;mail;Tour du Puy", File.ReadAllLines(StatsFile).Last());

        // While no mail server listens, the send ends on the failure window.
        Click(panel + "Final_Window/FinishButton", 0);
        // The panel is restarted from its first window for a second send.
        Click(panel + "QRCodeAndButton_Window/FirstValidation", 0);
        // Stopping cancels the server's token and waits for its task to end.
        MailServerListens(false);
        try
        {
            string screen = Send();
            Assert.Contains("Text \"Échec\"", screen);
            Assert.DoesNotContain("Envoyé", screen);
        }
        finally
        {
            // The server is restarted even on failure, so that later sends find it listening.
            MailServerListens(true);
        }
        Click(panel + "Final_Window/FinishButton", 0);
        // BackButton closes the QR window, so the panel is shut before the test ends.
        Click(panel + "QRCodeAndButton_Window/BackButton", 0);
        Assert.DoesNotContain("QRCodeAndButton_Window", Kiosk.Run("screen"));
    }

    // Valider, then the frames run until the final window shows the mail server's answer (bounded in real time).
    static string Send()
    {
        // Valider starts the send; the final window appears only once the mail server has
        // answered.
        Click("DownloadModule(Clone)/ValidateSend_Window/ValidateButton", 0);
        GameObject final = Find<RectTransform>("DownloadModule(Clone)/Final_Window").gameObject;
        // Each pass sleeps 100 ms of real time and runs 0.1 s of frames, for at most 20 real
        // seconds, or about 200 passes.
        for (var watch = System.Diagnostics.Stopwatch.StartNew(); !final.activeSelf && watch.Elapsed.TotalSeconds < 20; )
        {
            System.Threading.Thread.Sleep(100);
            Kiosk.Wait(0.1f);
        }
        // If the window never appeared, the dump lacks the result text and the caller's assertions
        // fail.
        return Kiosk.Run("screen");
    }
}
