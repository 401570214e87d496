/*
 * Loads two settings sources into a lazily created singleton and exposes them through static
 * accessors. The first call that reaches the instance (any getter that reads a JSON key) runs the
 * constructor, which parses the plain key=value terrain file into the static path and detail
 * properties and then parses config.json into the shared JSON object. Those static properties
 * therefore keep their defaults until some JSON-reading getter has been called. Most getters go
 * through ContainsKey and GetValue, and camera limits are converted once to world points and
 * cached in a static list.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

public class ConfigurationManager
{
    static ConfigurationManager mInstance = null;

    string JsonPath;
    JSONObject config;

    /// <summary>
    /// Cache filled by GetCamLimit; an empty list means not computed yet, so a conversion that
    /// yields zero rings is redone on every call.
    /// </summary>
    static List<List<Vector3>> camLimits = new List<List<Vector3>>();

    /// <summary>
    /// singleton
    /// </summary>
    /// <returns></returns>
    static ConfigurationManager GetInstance()
    {
        if (mInstance == null)
            mInstance = new ConfigurationManager();
        return mInstance;
    }

    /// <summary>
    /// MNT folder path
    /// </summary>
    public static string mntDataPath
    {
        get;
        private set;
    }

    /// <summary>
    /// RGB folder path
    /// </summary>
    public static string rgbDataPath
    {
        get;
        private set;
    }

    /// <summary>
    /// MNT nodata file path
    /// </summary>
    public static string mntNodataFilePath
    {
        get;
        private set;
    }

    /// <summary>
    /// RGB no data file path
    /// </summary>
    public static string rgbNodataFilePath
    {
        get;
        private set;
    }

    /// <summary>
    /// minmax file path
    /// </summary>
    public static string minmaxfilepath
    {
        get;
        private set;
    }

    public static string boundariesFilePath
    {
        get;
        private set;
    }

    public static float maxTileNbrToLoadPerFrame
    {
        get;
        private set;
    }

    /// <summary>
    /// Does JSON want updating.
    /// </summary>
    /// <returns></returns>
    public static bool GetUpdate()
    {
        // An absent "update" key counts as true, so downloads are refreshed unless the config
        // turns them off explicitly.
        return ContainsKey("update") ? GetValue("update").AsBool : true;
    }

    ConfigurationManager()
    {
        JsonPath = Path.Combine(Application.streamingAssetsPath, "config/config.json");

        // The terrain file is read first; any failure there is caught and logged inside
        // ReadTerrainData, so config.json is still parsed afterwards.
        ReadTerrainData();
        ReadConfig();
    }

    void ReadTerrainData()
    {
        var path = Path.Combine(Application.streamingAssetsPath, "config/terrainData.txt");

        try
        {
            // Debug.Break only pauses the editor; execution continues into the reader below, whose
            // exception on a missing file is caught and logged by the outer handler.
            if (!File.Exists(path))
            {
                Debug.LogError("No terrainData.txt defined ! ");
                Debug.Break();
            }

            using (StreamReader reader = new StreamReader(path))
            {
                string[] lLines = reader.ReadToEnd().Split('\n');

                for (int i = 0; i < lLines.Length; ++i)
                {
                    // A line counts only if splitting on '=' gives exactly two parts, so "a=b=c"
                    // is reported as a syntax error, while blank lines are skipped silently.
                    string[] lKeyValue = lLines[i].Trim().Split('=');

                    if (lKeyValue.Length == 2)
                    {
                        var key = lKeyValue[0].Trim();
                        // Unrecognised keys fall through the switch and are ignored without a
                        // message.
                        switch (key)
                        {
                            case "mnt_data_path":
                                // GetFullPath resolves a relative value against the process's
                                // current working directory, not against the streaming assets
                                // folder.
                                mntDataPath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "rgb_data_path":
                                rgbDataPath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "mnt_nodata_file_path":
                                mntNodataFilePath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "rgb_nodata_file_path":
                                rgbNodataFilePath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "minmax_file_path":
                                minmaxfilepath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "boundaries_file_path":
                                // An empty value leaves boundariesFilePath null instead of
                                // resolving it to the working directory.
                                if (!string.IsNullOrEmpty(lKeyValue[1].Trim()))
                                    boundariesFilePath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "detail":
                                int lDetail;
                                // Only integers are accepted: "80" gives 80, while "80.5" fails
                                // and falls back to 120; if the key is absent the property stays
                                // 0.
                                if (int.TryParse(lKeyValue[1].Trim(), out lDetail))
                                    maxTileNbrToLoadPerFrame = lDetail;
                                else
                                {
                                    Debug.LogError(path + ": 'detail' field could not be parsed");
                                    maxTileNbrToLoadPerFrame = 120;
                                }
                                break;
                        }
                    }
                    else if (!string.IsNullOrEmpty(lLines[i].Trim()))
                    {
                        Debug.LogError("Syntax error in " + path + ": " + lLines[i]);
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(path + " could not be read:");
            Debug.LogError(e.Message);
        }
    }

    void ReadConfig()
    {
        // There is no try block here, so a missing or unreadable config.json propagates out of the
        // constructor.
        var lTxt = File.ReadAllText(JsonPath);
        config = JSON.Parse(lTxt).AsObject;
    }

    /// <summary>
    /// Returns C# null for a missing key so callers can test with == null; a present key yields its
    /// SimpleJSON node.
    /// </summary>
    static JSONNode GetValue(string key)
    {
        if (ContainsKey(key))
            return GetInstance().config[key];
        else
            return null;
    }

    public static List<string> GetDataUrl(string language)
    {
        List<string> lUrls = new List<string>();
        // The key is built per language, so "en" reads "data_urls_en"; each array element's string
        // value becomes one URL.
        var values = GetValue("data_urls_" + language);
        for (int i = 0; i < values.Count; i++)
        {
            lUrls.Add(values[i].Value);
        }
        return lUrls;
    }

    public static List<string> GetOpenCloseUrl()
    {
        List<string> lUrls = new List<string>();
        var lJson = GetInstance().config["openclose_urls"];
        for (int i = 0; i < lJson.Count; i++)
        {
            lUrls.Add(lJson[i].Value);
        }
        return lUrls;
    }

    /// <summary>
    /// Retrieves all supported language strings (eg. "fr", "en", "at")
    /// </summary>
    /// <returns></returns>
    public static List<string> GetLanguages()
    {
        List<string> lLanguages = new List<string>();

        // Without a "languages" array the result is just "fr"; when the array is present, "fr"
        // appears only if it is listed.
        var lJsonObj = GetValue("languages");
        if (lJsonObj != null)
        {
            for (int i = 0; i < lJsonObj.Count; i++)
            {
                lLanguages.Add(lJsonObj[i]);
            }
        }
        else
            lLanguages.Add("fr");

        return lLanguages;
    }

    public static bool GetAudioConfig()
    {
        return GetValue("audio").AsBool;
    }

    public static float GetPOVDist()
    {
        // The configured distance is multiplied by the coordinate system's scale, so 100 at scale
        // 0.5 gives 50.
        return GetValue("povDistance").AsFloat * BaseApplication.GetInstance().CoordSystem.Scale;
    }

    /// <summary>
    /// Starting Euler angles of camera
    /// </summary>
    /// <returns></returns>
    public static Vector3 GetInitialRotation()
    {
        Vector3 camRotation = Vector3.zero;
        // An explicit (0,0,0) cannot be told apart from a missing key here, so both end up as the
        // default (30,0,0) below.
        if (ContainsKey("camRotation"))
            camRotation = Utils.Str2Vec3(GetValue("camRotation"));

        // default if no json config file
        if (camRotation == Vector3.zero)
            camRotation = new Vector3(30, 0, 0);

        return camRotation;
    }

    /// <summary>
    /// Far plane of camera
    /// </summary>
    /// <returns></returns>
    public static float GetFarPlane()
    {
        // Config numbers use '.' as decimal separator, whatever the machine's culture.
        return float.Parse(GetValue("farPlane").Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static float GetNearPlane()
    {
        return float.Parse(GetValue("nearPlane").Value, System.Globalization.CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// Minimum Altitude Above Terrain
    /// </summary>
    /// <returns></returns>
    public static float GetMinAltAboveTerrain()
    {
        return ConfigurationManager.GetValue("minAltitudeAboveTerrain").AsFloat;
    }

    /// <summary>
    /// Maximum Altitude Above Terrain
    /// </summary>
    /// <returns></returns>
    public static float GetMaxAltAboveTerrain()
    {
        return ConfigurationManager.GetValue("maxAltitudeAboveTerrain").AsFloat;
    }
    
    /// <summary>
    /// Vector of terrain offset
    /// </summary>
    /// <returns></returns>
    public static Vector2 GetTerrainOffset()
    {
        // Expects an array of at least two numbers: element 0 becomes x and element 1 becomes y.
        JSONNode lJsonObj = GetValue("offset");
        return new Vector2(lJsonObj[0].AsFloat, lJsonObj[1].AsFloat);
    }

    internal static Vector4 GetTerrainLimits()
    {
        var node = GetValue("terrain_limits");
        // The four array elements map in order to x, y, z and w.
        return new Vector4(node[0].AsFloat, node[1].AsFloat, node[2].AsFloat, node[3].AsFloat);
    }

    /// <summary>
    /// Retrieves a list of lists of WorldPoints to limit the camera by
    /// </summary>
    /// <returns></returns>
    public static List<List<Vector3>> GetCamLimit()
    {
        // Set default limits
        if (camLimits.Count == 0)
        {
            try
            {
                // A missing "cam_limit" key gives null, and reading its Count throws, as does
                // malformed data; either case lands in the catch and installs the default.
                camLimits = ConvertAllPoint(GetValue("cam_limit"));
            }
            catch
            {
                // The default is a 10000-unit square centred on the origin in the XZ plane, with
                // the first corner repeated at the end to close the ring.
                List<Vector3> lConfigCamLimits = new List<Vector3>();
                lConfigCamLimits.Add(new Vector3(-5000, 0, -5000));
                lConfigCamLimits.Add(new Vector3(5000, 0, -5000));
                lConfigCamLimits.Add(new Vector3(5000, 0, 5000));
                lConfigCamLimits.Add(new Vector3(-5000, 0, 5000));
                lConfigCamLimits.Add(new Vector3(-5000, 0, -5000));

                camLimits = new List<List<Vector3>> { lConfigCamLimits };
                Debug.LogError("Default cam limits used");
            }
        }

        return camLimits;
    }

    public static string GetOfficeMail()
    {
        return GetValue("office_mail");
    }

    public static string GetSmtpServer()
    {
        return GetValue("smtp_server");
    }

    public static string[] GetDptLandmarks()
    {
        var lDptLandMarks = GetValue("dpt_landmarks");
        string[] lTagArray = new string[lDptLandMarks.Count];

        for (int i = 0; i < lDptLandMarks.Count; ++i)
            lTagArray[i] = lDptLandMarks[i].Value;

        return lTagArray;
    }

    public static Vector3 TabCoord
    {
        get
        {
            var lJson = GetValue("coord");
            if (lJson == null)
                return new Vector3();

            var lCoordJsonArray = lJson.AsArray;
            // Only the first two entries are read, as integers, into x and z; y is always 0, and a
            // missing key gives (0,0,0).
            return new Vector3(lCoordJsonArray[0].AsInt, 0, lCoordJsonArray[1].AsInt);
        }
    }

    public static float Timeout
    {
        get
        {
            var lJson = GetValue("timeout");
            // Falls back to 15 when the key is absent.
            if (lJson == null)
                return 15f;
            return lJson.AsFloat;
        }
    }

    public static string GetTerrainFormat()
    {
        return GetValue("terrain_format");
    }

    public static bool ContainsKey(string key)
    {
        // SimpleJSON reports absent keys as equal to null, which this test relies on; the call
        // also builds the singleton on first use.
        return GetInstance().config[key] != null;
    }

    public static SeasonEnum GetSaison()
    {
        System.DateTime lNow = System.DateTime.Now;

        // Dates are "day/month" strings: element 0 is the day, element 1 the month, and the year
        // is always the current one, so "21/12" becomes 21 December.
        var seasonValue = GetValue("hiver_startdate").Value.Split('/');
        System.DateTime lTermineauhiver = new System.DateTime(lNow.Year, int.Parse(seasonValue[1]), int.Parse(seasonValue[0]));

        seasonValue = GetValue("ete_startdate").Value.Split('/');
        // Summer is the half-open range from the summer date up to the winter date of this year:
        // with summer "01/06" and winter "01/10", 15 July gives SUMMER and 15 January gives
        // WINTER. If the summer date falls after the winter date, the range is empty and WINTER is
        // always returned.
        if (new System.DateTime(lNow.Year, int.Parse(seasonValue[1]), int.Parse(seasonValue[0])) <= lNow && lNow < lTermineauhiver)
            return SeasonEnum.SUMMER;

        return SeasonEnum.WINTER;
    }

    /// <summary>
    /// Converts all the GPS points in lCoordNode to WorldPoints
    /// </summary>
    /// <param name="lCoordNode"></param>
    /// <returns></returns>
    public static List<List<Vector3>> ConvertAllPoint(JSONNode lCoordNode)
    {
        List<List<Vector3>> lPointsList = new List<List<Vector3>>();

        // Each element of the node is one ring of coordinate pairs, giving one list of world
        // points per ring.
        for (int i = 0; i < lCoordNode.Count; i++)
            lPointsList.Add(ConvertPoint(lCoordNode[i]));

        return lPointsList;
    }

    /// <summary>
    /// Converts all the coordinates in a JSONNode to WorldPoints
    /// </summary>
    /// <param name="lCoordNode"></param>
    /// <returns></returns>
    protected static List<Vector3> ConvertPoint(JSONNode lCoordNode)
    {
        ICoordinatesSystem coordinateSystem = BaseApplication.GetInstance().CoordSystem;
        Vector3[] points = new Vector3[lCoordNode.Count];

        // The first value of each pair becomes x and the second z, with y fixed at 0, before the
        // whole array goes through GPSToWorld.
        for (int i = 0; i < lCoordNode.Count; i++)
            points[i] = new Vector3(lCoordNode[i][0].AsFloat, 0, lCoordNode[i][1].AsFloat);

        return coordinateSystem.GPSToWorld(points).ToList();
    }
}
