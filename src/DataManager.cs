using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Downloads, caches and parses per-language data JSON into DataNode trees indexed by id and by
/// url.
/// </summary>
public class DataManager
{
    static DataManager mInstance = null;
    // Balises
    private const string cIdMenuTag = "id";
    private const string cNameMenuTag = "nom";
    private const string cEltsMenuTag = "fiches";
    private const string cMenuTag = "menu";
    private const string cMediaTag = "media";
    private const string cIdCardTag = "id";
    public const string cStyleTag = "type";
    public const string cGeometryTag = "geometry";

    /// <summary>
    /// Both maps hold the same nodes per language; ids and urls must each be unique within a
    /// language or Add throws.
    /// </summary>
    Dictionary<string, Dictionary<string, DataNode>> mAllNodesById = new Dictionary<string, Dictionary<string, DataNode>>(); // Language to (id to node)
    Dictionary<string, Dictionary<string, DataNode>> mAllNodesByUrl = new Dictionary<string, Dictionary<string, DataNode>>(); // Language to (url to node)

    /// <summary>
    /// Added by the app
    /// </summary>
    List<DataNode> mRuntimeNodes = new List<DataNode>();

    private DataManager() { }

    public static DataManager GetInstance()
    {
        if (mInstance == null)
            mInstance = new DataManager();
        return mInstance;
    }

    bool noError = true;
    public IEnumerator Setup()
    {
        mAllNodesById = new Dictionary<string, Dictionary<string, DataNode>>();
        mAllNodesByUrl = new Dictionary<string, Dictionary<string, DataNode>>();
        mRuntimeNodes = new List<DataNode>();

        List<string> lLanguages = ConfigurationManager.GetLanguages();
        // French is always loaded first, even when "languages" does not list it; Remove then drops
        // it from the list so it is not loaded twice.
        yield return CoroutineObject.GetInstance().StartCoroutine(LoadLanguage("fr"));
        lLanguages.Remove("fr");
        for (int i = 0; i < lLanguages.Count; ++i)
        {
            yield return CoroutineObject.GetInstance().StartCoroutine(LoadLanguage(lLanguages[i]));
        }
    }

    /// <summary>
    /// Starts loading the JSONs in the language's file.
    /// </summary>
    /// <param name="language"></param>
    /// <returns></returns>
    IEnumerator LoadLanguage(string language = "fr")
    {
        LoadingManager.SetInfo("Chargements des langues (" + language + ")");

        var lJsonDirPath = Path.Combine(Application.streamingAssetsPath, "json-" + language);
        // Creates the cache folder so the file enumeration below does not throw on first run.
        Directory.CreateDirectory(lJsonDirPath);

        List<string> dataUrl = ConfigurationManager.GetDataUrl(language);

        // If no data, no JSON
        if (dataUrl.Count == 0)
            yield break;

        yield return null;
        // After a download, files not stamped with today's yyyyMMdd prefix are deleted, but only
        // while noError holds; after any failure or skipped update every cached file is loaded
        // instead, including older days.
        yield return CoroutineObject.GetInstance().StartCoroutine(DownloadFiles(lJsonDirPath, dataUrl));

        var fileToDelete = new List<string>();
        string todayDate = DateTime.Now.ToString("yyyyMMdd");
        foreach (var file in Directory.GetFiles(lJsonDirPath))
        {
            // noError is shared across languages and reset only for an empty cache, so one failed
            // download keeps old files for all later languages that have a cache.
            if (!Path.GetFileName(file).StartsWith(todayDate) && noError)
                fileToDelete.Add(file);
            else
                yield return CoroutineObject.GetInstance().StartCoroutine(LoadFile(file, language));
        }
        for (int i = 0; i < fileToDelete.Count; ++i)
            File.Delete(fileToDelete[i]);
    }

    /// <summary>
    /// Download the JSONs
    /// </summary>
    /// <param name="dirTarget">The directory where the files wants to be, folder</param>
    /// <param name="urls">The urls to fetch the data, from </param>
    /// <returns></returns>
    IEnumerator DownloadFiles(string dirTarget, List<string> urls)
    {
        LoadingManager.isDownloading = true;

        // With an empty cache there is nothing to fall back on, so the request waits indefinitely
        // instead of the usual 60 seconds, and what it gets is written whatever earlier languages did.
        int lTimeout = 60;
        if (Directory.GetFiles(dirTarget).Length == 0)
        {
            lTimeout = int.MaxValue;
            noError = true;
        }
        else if (!ConfigurationManager.GetUpdate())
        {
            LoadingManager.isDownloading = false;
            noError = false;
            yield break;
        }
        
        for (int i = 0; i < urls.Count; ++i)
        {
            // Strips stray double quotes left around URLs in the config.
            urls[i] = urls[i].Replace("\"", string.Empty);
            Debug.Log("Download : " + urls[i]);

            LoadingManager.SetInfo("Chargements des données (00%)");
            yield return null;

            UnityWebRequest lWWW = UnityWebRequest.Get(urls[i]);
            lWWW.timeout = lTimeout;

            var waiter = lWWW.SendWebRequest();

            // wait until download complete
            while (!waiter.isDone)
            {
                LoadingManager.SetInfo("Chargements des données (" + (waiter.progress).ToString("00%") + ")");
                yield return null;
            }

            // Accumulates with &=, so after the first failure later URLs still download but are no
            // longer written.
            noError &= !lWWW.isHttpError && !lWWW.isNetworkError;

            string todayDate = DateTime.Now.ToString("yyyyMMdd");
            // File index follows the URL position, e.g. the third URL today becomes
            // "yyyyMMdd_data_2.json", overwriting a same-day earlier download.
            var filename = todayDate + "_data_" + i + ".json";

            if (noError)
            {
                LoadingManager.SetInfo("Ecritures des fichiers");
                yield return null;

                System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
                s.Start();
                File.WriteAllText(Path.Combine(dirTarget, filename), lWWW.downloadHandler.text);
                s.Stop();

                Debug.Log("Ecritures des fichiers : " + s.ElapsedMilliseconds + "ms");

                yield return null;
            }
            else
            {
                Debug.LogError("erreur lors du chargement du fichier de données : " + lWWW.error);
            }
            lWWW.Dispose();
        }
        LoadingManager.isDownloading = false;
    }

    /// <summary>
    /// Loads a JSON file given a path and a language
    /// </summary>
    /// <param name="pPath"></param>
    IEnumerator LoadFile(string pPath, string pLanguage)
    {
        LoadingManager.SetInfo("Chargement des infos");

        // Lance le chargement de toutes les données
        string lJSonString = File.ReadAllText(pPath);
        JSONNode AppNode = JSON.Parse(lJSonString);

        yield return CoroutineObject.GetInstance().StartCoroutine(LoadAllInfos(AppNode[cMenuTag], pLanguage));
        // Legend entries get urls under "/legend", keeping them apart from menu urls.
        yield return CoroutineObject.GetInstance().StartCoroutine(LoadAllInfos(AppNode["legend"], pLanguage, "/legend"));
    }

    /// <summary>
    /// Gets all the nodes generated from the JSON, in all languages
    /// </summary>
    /// <returns></returns>
    public List<DataNode> GetAllNode()
    {
        var dataNodeList = new List<DataNode>();
        List<string> lLanguages = ConfigurationManager.GetLanguages();

        for (int i = 0; i < lLanguages.Count; ++i)
        {
            if (mAllNodesById.ContainsKey(lLanguages[i]))
                dataNodeList.AddRange(mAllNodesById[lLanguages[i]].Values);
        }

        return dataNodeList;
    }

    /// <summary>
    /// Retrieves a node by id or url
    /// </summary>
    /// <param name="pInfo"></param>
    /// <returns></returns>
    public DataNode GetNode(string pInfo)
    {
        try
        {
            if (!mAllNodesById.ContainsKey(LanguageManager.CurrentLanguage))
            {
                // Setup returns an iterator that is never run here, so this call does nothing; the
                // lookup below then throws and is logged.
                Setup();
            }

            if (mAllNodesById[LanguageManager.CurrentLanguage] != null)
            {
                if (mAllNodesById[LanguageManager.CurrentLanguage].ContainsKey(pInfo))
                {
                    return mAllNodesById[LanguageManager.CurrentLanguage][pInfo];
                }
                else if (mAllNodesByUrl[LanguageManager.CurrentLanguage].ContainsKey(pInfo))
                {
                    return mAllNodesByUrl[LanguageManager.CurrentLanguage][pInfo];
                }
                else if (pInfo.EndsWith("/"))
                {
                    // Retries the url lookup without a trailing slash, e.g. "/ete/" finds "/ete".
                    pInfo = pInfo.Substring(0, pInfo.Length - 1);
                    if (mAllNodesByUrl[LanguageManager.CurrentLanguage].ContainsKey(pInfo))
                        return mAllNodesByUrl[LanguageManager.CurrentLanguage][pInfo];

                }
            }
            else
            {
                GetAllNode();
                return mAllNodesById[LanguageManager.CurrentLanguage][pInfo];
            }
        }
        catch (Exception error)
        {
            Debug.LogError("Le node demandé n'existe pas : " + error.Message);
        }
        return null;
    }

    /// <summary>
    /// Gets all nodes near the pUrl node (descendants)
    /// </summary>
    /// <param name="pURL"></param>
    /// <returns></returns>
    public List<DataNode> GetNodeAndChildren(string pURL)
    {
        List<DataNode> lNodes = new List<DataNode>();

        DataNode currentNode = GetNode(pURL);
        if (currentNode != null)
        {
            Queue<DataNode> lToTreat = new Queue<DataNode>();
            lToTreat.Enqueue(currentNode);
            // prend toutes les datas liées à l'url demandée
            while (lToTreat.Count > 0)
            {
                var lCurrent = lToTreat.Dequeue();

                lNodes.Add(lCurrent);
                // Met les enfants du nodes de parcours en regard
                foreach (var lChild in lCurrent.Children)
                    lToTreat.Enqueue(lChild);
            }
        }

        return lNodes;
    }

    /// <summary>
    /// Retrieves nodes of type T
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public Dictionary<string, DataNode> GetAllNodeByMapObjectType<T>() where T : MapObject
    {
        Dictionary<string, DataNode> dico = new Dictionary<string, DataNode>();
        foreach (var kvPair in mAllNodesById[LanguageManager.CurrentLanguage])
            if (kvPair.Value.MapObject is T)
                dico.Add(kvPair.Key, kvPair.Value);


        return dico;
    }

    /// <summary>
    /// Loads all the data in the JSON file
    /// </summary>
    /// <param name="pRoot"></param>
    /// <param name="pLanguage"></param>
    /// <returns></returns>
    IEnumerator LoadAllInfos(JSONNode pRoot, string pLanguage, string baseUrl = "")
    {
        if (!mAllNodesById.ContainsKey(pLanguage))
            mAllNodesById.Add(pLanguage, new Dictionary<string, DataNode>());
        if (!mAllNodesByUrl.ContainsKey(pLanguage))
            mAllNodesByUrl.Add(pLanguage, new Dictionary<string, DataNode>());

        for (int i = 0; i < pRoot.Count; ++i)
        {
            LoadData(pRoot[i], baseUrl, pLanguage);
            LoadingManager.SetInfo("Chargement des données (" + i + "/" + pRoot.Count + ")");
            yield return null;
        }
    }

    /// <summary>
    /// Loads one data node based on the nodes in the JSON
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pUrl"></param>
    /// <param name="pLanguage"></param>
    /// <returns></returns>
    DataNode LoadData(JSONNode pData, string pUrl, string pLanguage)
    {
        string Id = pData[cIdMenuTag];
        // Urls are built from the parent url plus "/" and the id, e.g. "" and "ete" give "/ete".
        string lUrl = pUrl + "/" + Id;

        // In the Jalrobex template, nodes under winter paths get a "_hiver" suffix on id and url so they do
        // not merge with same-id summer nodes; the three listed roots keep their plain names.
        if (BaseApplication.GetInstance().currentTemplate == BaseApplication.Template.Jalrobex &&
           lUrl.Contains("hiver"))
        {
            if (lUrl == "/hiver" ||
                lUrl == "/hiver/sejourner_hiver" ||
                lUrl == "/hiver/pratiquer_hiver") { }
            else
            {
                Id += "_hiver";
                lUrl += "_hiver";
            }
        }

        // A node seen before with the same id is reused and only gains new children, so one id can
        // appear in several menus while holding its first url and data.
        if (!mAllNodesById[pLanguage].ContainsKey(Id))
        {
            DataNode lNode = new DataNode(Id, lUrl, pData, pData["name"]);
            lNode.MapObject = MapObject.CreateMapObject(lNode.Behaviour.WorldNode, lNode, lNode.Behaviour.WorldStyle);

            var lSousMenu = pData[cMenuTag];
            if (lSousMenu != null)
            {
                for (int i = 0; i < lSousMenu.Count; i++)
                {
                    lNode.AddChild(LoadData(lSousMenu[i], lUrl, pLanguage));
                }
            }
            var lEltsMenu = pData[cEltsMenuTag];
            if (lEltsMenu == null)
                lEltsMenu = pData["fiche"];
            if (lEltsMenu != null)
            {
                for (int i = 0; i < lEltsMenu.Count; i++)
                {
                    lNode.AddChild(LoadData(lEltsMenu[i], lUrl, pLanguage));
                }
            }

            // Children are registered before their parent because registration follows the
            // recursive calls.
            mAllNodesByUrl[pLanguage].Add(lNode.Url, lNode);
            mAllNodesById[pLanguage].Add(lNode.Id, lNode);
            return lNode;
        }
        else
        {
            DataNode lNode = mAllNodesById[pLanguage][Id];

            var lSousMenu = pData[cMenuTag];
            if (lSousMenu != null)
            {
                for (int i = 0; i < lSousMenu.Count; i++)
                {
                    DataNode lSousElt = LoadData(lSousMenu[i], lUrl, pLanguage);
                    if (!lNode.Children.Contains(lSousElt))
                        lNode.AddChild(lSousElt);
                }
            }
            var lEltsMenu = pData[cEltsMenuTag];
            if (lEltsMenu == null)
                lEltsMenu = pData["fiche"];
            if (lEltsMenu != null)
            {
                for (int i = 0; i < lEltsMenu.Count; i++)
                {
                    DataNode lSousElt = LoadData(lEltsMenu[i], lUrl, pLanguage);
                    if (!lNode.Children.Contains(lSousElt))
                        lNode.AddChild(lSousElt);
                }
            }

            return lNode;
        }
    }

    /// <summary>
    /// Creates a Data Node object, added at runtime by the app
    /// </summary>
    /// <param name="pUrl"></param>
    /// <returns></returns>
    public DataNode CreateData(string pUrl, string pId = null)
    {
        // Generated ids count runtime nodes, e.g. the third created node is "created_2"; a node
        // added to the current language must have a unique id and url or Add throws.
        string lIdLocale = "created_" + mRuntimeNodes.Count;

        if (pId != null)
            lIdLocale = pId;

        DataNode lNode = new DataNode(lIdLocale, pUrl, null, "");
        mRuntimeNodes.Add(lNode);
        mAllNodesById[LanguageManager.CurrentLanguage].Add(lNode.Id, lNode);
        mAllNodesByUrl[LanguageManager.CurrentLanguage].Add(lNode.Url, lNode);
        return lNode;
    }
}
