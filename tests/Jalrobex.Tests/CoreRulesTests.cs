/*
 * Runs the static configuration, style, language and parsing helpers on the state the kiosk
 * fixture booted. Log checks note the length of Kiosk.Log before a call and read only the text
 * appended after it. The cam-limit test rewrites config.json and clears the configuration
 * singleton by reflection. It then puts the file, the culture and the old instance back in a
 * finally block, so later tests in the collection meet the booted state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using SimpleJSON;
using UnityEngine;
using Xunit;

// Rules of the configuration, styles, translations and parsers, on the sample files of the kiosk's copy.
[Collection("kiosk")]
public class CoreRulesTests
{
    [Fact]
    public void CamLimitIsConvertedFromMapCoordinatesToWorld()
    {
        // World = (map - top left of the pyramid + (-2500, 2500) * 128) / 128, top left (340201, 6768866).
        var lLimit = ConfigurationManager.GetCamLimit()[0];
        // The limit has five points. Points 0 and 2 are checked to three decimals: times 128 they
        // give -200 and 1450, so each value is exact in a float.
        Assert.Equal(5, lLimit.Count);
        Assert.Equal(-1.5625f, lLimit[0].x, 3);
        Assert.Equal(-1.5625f, lLimit[0].z, 3);
        Assert.Equal(11.328125f, lLimit[2].x, 3);
        Assert.Equal(11.328125f, lLimit[2].z, 3);

        // The camera's planes read the same under a culture whose decimal separator is a point.
        string lPath = "Assets/StreamingAssets/config/config.json", lConfig = File.ReadAllText(lPath);
        // The booted instance is saved in lBoot so the finally block can put it back.
        FieldInfo lInstance = typeof(ConfigurationManager).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static);
        object lBoot = lInstance.GetValue(null);
        CultureInfo lCulture = CultureInfo.CurrentCulture;
        try
        {
            // If either searched text is missing from the sample, Replace leaves the file
            // unchanged and the asserts below fail, so they depend on the sample's exact spelling.
            File.WriteAllText(lPath, lConfig.Replace("\"farPlane\": 10000", "\"farPlane\": 1000.5").Replace("\"1E-1\"", "0.5"));
            // The asserts rely on the getters reading the rewritten file again once the instance
            // is null.
            lInstance.SetValue(null, null);
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.Equal(1000.5f, ConfigurationManager.GetFarPlane());
            Assert.Equal(0.5f, ConfigurationManager.GetNearPlane());
        }
        finally
        {
            CultureInfo.CurrentCulture = lCulture;
            File.WriteAllText(lPath, lConfig);
            lInstance.SetValue(null, lBoot);
        }
    }

    [Fact]
    public void StyleLooksUpOwnKeyThenChainRefThenDefault()
    {
        Style lCircuit = Style.GetStyle("Default_Circuit");
        AssertColor(20, 130, 60, 255, lCircuit.GetColor("bloc_color"));
        AssertColor(255, 220, 150, 255, lCircuit.GetColor("highlight_color"));
        AssertColor(0, 90, 160, 255, lCircuit.GetColor("color"));
        int lStart = Kiosk.Log.Length;
        // A missing key falls through to the default style, gives white and logs a line naming
        // that style and the key.
        Assert.Equal(Color.white, lCircuit.GetColor("no_such_key"));
        Assert.Contains("default:no_such_key isn't define", Kiosk.Log.ToString(lStart, Kiosk.Log.Length - lStart));
        // GetString has no fallback; a list of refs names one style; an unknown ref gives the default.
        Assert.Equal("", lCircuit.GetString("highlight_color"));
        Assert.Same(Style.GetStyle("SimpleMenuItem"), Style.GetStyle("IconMenuItem"));
        Assert.Same(Style.GetStyle("default"), Style.GetStyle("no_such_style"));
    }

    [Fact]
    public void TranslationsComeFromTheCurrentLanguageColumn()
    {
        // The language is process-wide state shared with other tests. The refused "de" leaves it
        // on "fr".
        if (LanguageManager.CurrentLanguage != "fr")
            LanguageManager.GetInstance().SetLanguage("fr");
        Assert.Equal("Démarrer", LanguageManager.GetValue("Main_Start"));
        Assert.Equal("", LanguageManager.GetValue("No_Such_Key"));
        // A language absent from the CSV and the config is refused.
        LanguageManager.GetInstance().SetLanguage("de");
        Assert.Equal("fr", LanguageManager.CurrentLanguage);
    }

    [Fact]
    public void UtilsParsersReadVectorsColoursDurationsAndTables()
    {
        Assert.Equal(new Vector3(1.5f, -2f, 3f), Utils.Str2Vec3("(1.5,-2,3)"));
        int lStart = Kiosk.Log.Length;
        // A string with two components gives Vector3.zero and logs an error, rather than throwing.
        Assert.Equal(Vector3.zero, Utils.Str2Vec3("(1,2)"));
        Assert.Contains("ERROR: Fail to parse to Vector3 : (1,2)", Kiosk.Log.ToString(lStart, Kiosk.Log.Length - lStart));

        AssertColor(255, 128, 0, 255, Utils.Str2Color("(255,128,0)"));
        AssertColor(0, 90, 160, 120, Utils.Str2Color("(0,90,160,120)"));
        // A component that is not a number reads as 0, and with three components alpha is 255.
        AssertColor(0, 10, 20, 255, Utils.Str2Color("(x,10,20)"));

        Assert.Equal(90, Utils.StrDurationToMinutes("90"));
        // Hours and minutes add up: 2 × 60 + 30 = 150. "2 jours" gives 2 × 24 × 60 = 2880.
        Assert.Equal(150, Utils.StrDurationToMinutes("2h30"));
        Assert.Equal(60, Utils.StrDurationToMinutes("1h"));
        Assert.Equal(45, Utils.StrDurationToMinutes("45min"));
        Assert.Equal(2880, Utils.StrDurationToMinutes("2 jours"));
        // Assert.Throws needs exactly Exception, not a subclass of it.
        Assert.Throws<Exception>(() => Utils.StrDurationToMinutes("long"));

        JSONNode lTable = JSON.Parse("[\" a\", \"  \", \"b \"]");
        // Entries that are only spaces are dropped, and the others keep their spaces.
        Assert.Equal(new[] { " a", "b " }, Utils.CreateListFromJSONTable(lTable));
        // The joined text keeps the blank entry and loses only its outer spaces, as if the whole
        // string were trimmed.
        Assert.Equal("a\n  \nb", Utils.CreateTextFromJSONTable(lTable));
        Assert.Equal("", Utils.CreateTextFromJSONTable(null));
    }

    static void AssertColor(int r, int g, int b, int a, Color c)
    {
        // Each channel is scaled by 255 and rounded, so float error in the stored colour doesn't
        // break the integer comparison.
        Assert.Equal(new[] { r, g, b, a }, new[] { (int)Math.Round(c.r * 255), (int)Math.Round(c.g * 255), (int)Math.Round(c.b * 255), (int)Math.Round(c.a * 255) });
    }
}
