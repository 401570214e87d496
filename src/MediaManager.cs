/*
 * Keeps a local media folder in step with remote content and serves its files by id. Setup runs
 * DownloadAllMedia, which gathers URLs from landmark configuration, data node content and style
 * values, then fetches each missing file into the folder. LoadLocalMedia then maps every file name
 * without extension to its path. GetTexture, GetSprite, GetMesh, IsVideo, GetVideo, GetFile and
 * LoadTextureAsync resolve an id through that map, so they find nothing local until Setup has
 * finished. Loaded textures are cached in a static dictionary that Reset clears.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MediaManager
{
    private const string pritetroDefaultPath = "http://media.example/AppPritetro/Pritetro_Projets/Pritetro_Default";

    private const string cIdKey = "id";
    private const string cUrlKey = "url";

    private static MediaManager mInstance;
    public static bool downloadSucceded = false;
    /// <summary>
    /// This is the cache for LoadTextureAsync, keyed by file name without extension. A null value
    /// means a load was started but has not stored a texture yet.
    /// </summary>
    private static Dictionary<string, Texture> loadedTexture = new Dictionary<string, Texture>();
    /// <summary>
    /// The flag is shared by all LoadTextureAsync calls so that only one web request runs at a
    /// time. The other calls wait in a spin loop until it clears.
    /// </summary>
    public static bool isLoadingTex = false;
    public static Texture NoImage;
    private static Texture WaitTexture;

    public string MediaFolder
    {
        get;
        private set;
    }

    public static MediaManager GetInstance()
    {
        if (MediaManager.mInstance == null)
        {
            MediaManager.mInstance = new MediaManager();
        }
        return mInstance;
    }

    private Dictionary<string, string> mLocalUrlById;

    private string mRootPath;

    private MediaManager()
    {
        string lRoot = Directory.GetCurrentDirectory();
        // When this marker file exists, the Media folder sits beside the working directory instead
        // of inside it.
        if (File.Exists("C:/Pritetro/id.txt"))
        {
            lRoot = Directory.GetParent(Directory.GetCurrentDirectory()).FullName;
        }
        mRootPath = Path.Combine(lRoot, "Media");

        // CreateDirectory does nothing when the folder already exists, so repeated runs keep
        // earlier downloads.
        Directory.CreateDirectory(mRootPath);
        MediaFolder = mRootPath;
    }

    public IEnumerator Setup()
    {
        mLocalUrlById = new Dictionary<string, string>();
        NoImage = TexturesUtils.TextureFromFile(System.IO.Path.Combine(Application.streamingAssetsPath, "NoImage.png"));

        mLocalUrlById = new Dictionary<string, string>();
        LoadingManager.SetInfo("Téléchargements des nouvelles données ...");
        // The id map is built only after every download finishes, so it also indexes files that
        // were already present from earlier runs.
        yield return CoroutineObject.GetInstance().StartCoroutine(DownloadAllMedia());
        LoadLocalMedia();
    }

    private List<string> GetLandmarksFiles()
    {
        List<string> toDownload = new List<string>();
        string[] dpts = ConfigurationManager.GetDptLandmarks();
        string URL = "http://media.example/AppPritetro/Pritetro_Projets/fullLandmark/";
        toDownload.Add(Path.Combine(URL, "landmarks_france.json"));
        // The list holds one JSON file plus three files per entry, so two entries give seven URLs.
        for (int i = 0; i < dpts.Length; i++)
        {
            toDownload.Add(Path.Combine(URL, "landmarkNames_" + dpts[i] + ".png"));
            toDownload.Add(Path.Combine(URL, "landmark_" + dpts[i] + ".txt"));
            toDownload.Add(Path.Combine(URL, dpts[i] + "_tex.txt"));
        }
        return toDownload;
    }
    //Retrieve all media needed from DataManager
    public IEnumerator DownloadAllMedia()
    {
        // The flag is set true at the start of each pass, and Downloading clears it on any failed
        // download or conversion.
        downloadSucceded = true;

        List<string> toDownload = GetLandmarksFiles();
        //Retrive Media from dataNode
        foreach (DataNode dataNode in DataManager.GetInstance().GetAllNode())
        {
            if (dataNode.ContentNode != null)
            {
                // Every element of the images array and the single video value are queued exactly
                // as stored.
                if (dataNode.ContentNode["images"] != null)
                {
                    for (int i = 0; i < dataNode.ContentNode["images"].Count; i++)
                        toDownload.Add(dataNode.ContentNode["images"][i]);
                }
                if (dataNode.ContentNode["video"] != null)
                {
                    toDownload.Add(dataNode.ContentNode["video"]);
                }
            }
        }

        //Retrieve Meida from style
        List<Style> allStyle = Style.GetAllStyles();
        for (int i = 0; i < allStyle.Count; i++)
        {
            List<string> tabs = allStyle[i].GetAllValues();
            for (int j = 0; j < tabs.Count; j++)
            {
                // Full URLs are queued directly, and values under the listed relative folders are
                // resolved against the default media base path. Every other style value is
                // ignored.
                if (tabs[j].StartsWith("http"))
                {
                    toDownload.Add(tabs[j]);
                }
                if (    tabs[j].StartsWith("poi_images/") ||
                        tabs[j].StartsWith("icones/") || 
                        tabs[j].StartsWith("pictogrammes/") || 
                        tabs[j].StartsWith("logos/") || 
                        tabs[j].StartsWith("icones_rename/")
                )
                {
                    toDownload.Add(Path.Combine(pritetroDefaultPath, tabs[j]));
                }
            }
        }

        yield return CoroutineObject.GetInstance().StartCoroutine(Downloading(toDownload));
    }
    /// <summary>
    /// methode to patch the history error on https requests
    /// </summary>
    private class MyWebClient : System.Net.WebClient
    {
        /// <summary>
        /// This runs for each request and installs the validation callback on ServicePointManager,
        /// which applies to the whole process.
        /// </summary>
        protected override System.Net.WebRequest GetWebRequest(System.Uri address)
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)base.GetWebRequest(address);
            request.ClientCertificates.Add(new System.Security.Cryptography.X509Certificates.X509Certificate());
            return request;
        }

        public bool MyRemoteCertificateValidationCallback(System.Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            bool isOk = true;
            // A missing certificate or a host name mismatch is never accepted.
            if ((sslPolicyErrors & ~System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != System.Net.Security.SslPolicyErrors.None)
            {
                return false;
            }
            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
            {
                // Only chain errors reach this point. Each chain status other than unknown
                // revocation triggers a rebuild with online revocation checking over the entire
                // chain and a one-minute timeout, and a failed rebuild rejects the certificate.
                for (int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    if (chain.ChainStatus[i].Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        chain.ChainPolicy.RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag.EntireChain;
                        chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.Online;
                        chain.ChainPolicy.UrlRetrievalTimeout = new System.TimeSpan(0, 1, 0);
                        chain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.NoFlag;
                        bool chainIsValid = chain.Build((System.Security.Cryptography.X509Certificates.X509Certificate2)certificate);
                        if (!chainIsValid)
                        {
                            isOk = false;
                            break;
                        }
                    }
                }
            }
            // Chain errors made up only of unknown revocation status are accepted.
            return isOk;
        }
    }

    private IEnumerator Downloading(List<string> urls)
    {
        Debug.Log("Start downloadling " + urls.Count + " files");
        MyWebClient wcClient = new MyWebClient();
        List<string> filesToDelete = new List<string>();
        for (int i = 0; i < urls.Count; i++)
        {
            // The destination is the folder plus the URL's file name. URLs sharing a file name
            // therefore map to one local file, only the first is fetched, and an existing file is
            // never downloaded again.
            string destination = Path.Combine(mRootPath, Path.GetFileName(urls[i]));
            if (!File.Exists(destination))
            {
                try
                {
                    Debug.Log("Download " + urls[i] + " to " + destination);
                    // DownloadFile is synchronous, so each file blocks the frame. The coroutine
                    // yields only after a file has succeeded.
                    wcClient.DownloadFile(urls[i], destination);
                }
                catch(System.Exception e)
                {
                    // The partial file is recorded and deleted after the loop.
                    filesToDelete.Add(destination);
                    downloadSucceded = false;
                    Debug.LogError("Issue when downloading : " + urls[i]);
                    Debug.LogError("Error downloading : " + e.Message);
                    continue;
                }
                //test Convert image
                if (destination.ToLower().EndsWith("jpg") || destination.ToLower().EndsWith("jpeg") || destination.ToLower().EndsWith("png") || destination.ToLower().EndsWith("bmp"))
                {
                    // Images whose path contains this text are kept as downloaded. All other
                    // images go through TexturesUtils.ConvertImage with these arguments, and a
                    // failed conversion marks the file for deletion.
                    if(!destination.ToLower().Contains("landmarknames"))
                    {
                        try
                        {
                            TexturesUtils.ConvertImage(destination, 1920, 1080, 90);
                        }
                        catch (System.Exception e)
                        {
                            downloadSucceded = false;
                            Debug.LogError("Error when convert : " + e.GetType() + " : " + e.Message);
                            Debug.Log("Trace : " + e.StackTrace);
                            filesToDelete.Add(destination);
                            continue;
                        }
                        //end test
                    }
                }
                //********************************************
                LoadingManager.SetInfo("Téléchargement des fichiers : " + ((float)i / urls.Count).ToString("00 %") +  "\n(" + i + "/" + urls.Count + " fichiers)");
                // Progress shows i over the count before the current file, so i=5 of 20 reads "25
                // %". Yielding here lets the loading screen redraw.
                yield return null;
            }
        }
        //delete corrupted jpg/png
        for(int i = 0; i < filesToDelete.Count; i++)
        {
            try
            {
                // A failed deletion is ignored. The file stays and, because it exists, the next
                // pass skips it.
                File.Delete(filesToDelete[i]);
            }
            catch
            {
                continue;
            }
        }
    }

   

    private void LoadLocalMedia()
    {
        DirectoryInfo info = new DirectoryInfo(MediaFolder);

        string[] files = Directory.GetFiles(mRootPath);

        foreach (var file in files)
        {
            string id = Path.GetFileNameWithoutExtension(file);
            // When two files share a name without extension, the one Directory.GetFiles lists
            // first keeps the id.
            if (!mLocalUrlById.ContainsKey(id))
            {
                mLocalUrlById.Add(id, file);
            }
        }
    }

    public IEnumerator LoadTextureAsync(string value, RawImage mImg, Vector2 maxSize)
    {
        if (WaitTexture == null)
        {
            // The wait texture is read from the media folder only once and then reused by every
            // call.
            WaitTexture = TexturesUtils.TextureFromFile(Path.Combine(MediaFolder, "Main/Load.png"));
        }
        mImg.texture = WaitTexture;
        Vector2 saveSize = mImg.rectTransform.sizeDelta;
        mImg.SetNativeSize();
        // The id is the file name without its extension, as in the id map, e.g. "x/a.b.jpg" gives "a.b".
        string lId = Path.GetFileNameWithoutExtension(value);
        if (mLocalUrlById.ContainsKey(lId))
        {
            // A known id is loaded from its local file through a file URL with forward slashes.
            // Any other value is requested as given.
            value = "file:///" + mLocalUrlById[lId].Replace('\\', '/');
        }
        else
        {
            Debug.Log("Download file : " + value);
        }

        // A cached texture skips the request entirely. The rotation left by the wait spinner is
        // reset first.
        if (loadedTexture.ContainsKey(lId) && loadedTexture[lId] != null)
        {
            Texture tex = loadedTexture[lId];
            mImg.rectTransform.eulerAngles = Vector3.zero;
            mImg.texture = tex;
            mImg.rectTransform.sizeDelta = saveSize;
            if (maxSize != Vector2.zero && tex != null)
            {
                // The image is scaled to cover maxSize using integer math. For maxSize 400x300 and
                // a 1000x500 texture, width is 300*1000/500 = 600 and height stays 300. For a
                // 500x1000 texture, width 150 is under 400, so height becomes 400*1000/500 = 800
                // and width becomes 400.
                int width = ((int)maxSize.y * tex.width) / tex.height;
                int height = (int)maxSize.y;
                if (width < maxSize.x)
                {
                    height = ((int)maxSize.x * tex.height) / tex.width;
                    width = (int)maxSize.x;
                }
                mImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                mImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            }
            yield break;
        }
        if (!loadedTexture.ContainsKey(lId))
        {
            // The null placeholder marks the id as in progress until the load stores its texture.
            loadedTexture.Add(lId, null);
        }

        // This waits for any other load to finish while spinning the image at 180 degrees per
        // second.
        while (isLoadingTex)
        {
            mImg.rectTransform.eulerAngles += new Vector3(0f, 0f, 180f * -Time.deltaTime);
            yield return null;
        }
        isLoadingTex = true;
        UnityWebRequest lWW = UnityWebRequestTexture.GetTexture(value);
        UnityWebRequestAsyncOperation lWait = lWW.SendWebRequest();
        // The loop also ends when the image is destroyed, which Unity's null check reports.
        while (!lWait.isDone && mImg != null)
        {
            mImg.rectTransform.eulerAngles += new Vector3(0f, 0f, 180f * -Time.deltaTime);
            yield return null;
        }
        // An image destroyed meanwhile (its screen closed) gets nothing, and the next load goes on.
        if (mImg == null)
        {
            lWW.Dispose();
            isLoadingTex = false;
            yield break;
        }
        mImg.rectTransform.eulerAngles = Vector3.zero;
        Texture lTexture = DownloadHandlerTexture.GetContent(lWW);
        // A failed request or an 8x8 result is treated as unreadable and replaced by NoImage.
        if (lWW.error != null || (lTexture.width == 8 && lTexture.height == 8))
        {
            lTexture = NoImage;
            if (lWW.error != null)
            {
                Debug.Log(lWW.error);
            }
            else
            {
                Debug.Log("Wrong format :" + value);
            }
        }
        else
        {
            lTexture.name = value;
        }
        lWW.Dispose();
        // The texture is stored even when it is NoImage, so later calls for the same id do not
        // retry the request.
        loadedTexture[lId] = lTexture;

        mImg.texture = lTexture;
        mImg.rectTransform.sizeDelta = saveSize;
        if (maxSize != Vector2.zero && lTexture != null)
        {
            mImg.SetNativeSize();
            int width = ((int)maxSize.y * lTexture.width) / lTexture.height;
            int height = (int)maxSize.y;
            if (width < maxSize.x)
            {
                height = ((int)maxSize.x * lTexture.height) / lTexture.width;
                width = (int)maxSize.x;
            }
            mImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            mImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
        yield return null;
        // The flag is cleared one frame after the texture is set, which releases the next waiting
        // load.
        isLoadingTex = false;
    }

    public void Reset()
    {
        // Only the dictionary is cleared here. UnloadUnusedAssets then frees textures that nothing
        // references any more.
        loadedTexture.Clear();
        Resources.UnloadUnusedAssets();
    }

    private void LoadMedia(SimpleJSON.JSONNode pNode)
    {
        if (pNode[cIdKey] != null && pNode[cUrlKey] != null)
        {
            // Dictionary.Add throws if the id is already mapped.
            mLocalUrlById.Add(pNode[cIdKey], pNode[cUrlKey]);
        }
        else
            return;
    }

    /// <summary>
    /// Retourne le rootPath des médias.
    /// </summary>
    /// <returns></returns>
    public string GetRootPath()
    {
        return this.mRootPath;
    }

    /// <summary>
    /// Function permetting to retrive texture by the id of the media
    /// </summary>
    /// <param name="pId"></param>
    /// <returns></returns>
    public Sprite GetSprite(string pId)
    {
        Texture2D texture = GetTexture(pId);
        if (texture == null) return null;
        // The sprite covers the whole texture with a centred pivot.
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = texture.name;

        return sprite;
    }
    public Mesh GetMesh(string pId)
    {
        // The id is tried as given first, then without its extension.
        if (mLocalUrlById.ContainsKey(pId))
            return FastObjImporter.Instance.ImportFile(mLocalUrlById[pId]);
        else if (mLocalUrlById.ContainsKey(Path.GetFileNameWithoutExtension(pId)))
            return FastObjImporter.Instance.ImportFile(mLocalUrlById[Path.GetFileNameWithoutExtension(pId)]);

        Debug.Log("No mesh for id : " + pId);
        return null;
    }

    /// <summary>
    /// Function permetting to retrive texture by the id of the media
    /// </summary>
    /// <param name="pId"></param>
    /// <returns></returns>
    public Texture2D GetTexture(string pId)
    {
        if (string.IsNullOrEmpty(pId))
            return null;
        Texture2D lResult = null;
        string lName = "";

        // Ids are matched without extension, so "a.png" and "a.jpg" resolve to the same mapped
        // file.
        pId = Path.GetFileNameWithoutExtension(pId);
        string lUrl = "";
        if (mLocalUrlById != null && mLocalUrlById.ContainsKey(pId))
        {
            lUrl = mLocalUrlById[pId];
        }
        lResult = TexturesUtils.TextureFromFile(lUrl);

        if (lResult != null)
            lResult.name = lName;
        else
            Debug.Log("result null" + lResult);

        return lResult;
    }

    public bool IsVideo(string URL)
    {
        string lId = Path.GetFileNameWithoutExtension(URL);
        string lUrl = "";

        if (mLocalUrlById != null && mLocalUrlById.ContainsKey(lId))
        {
            lUrl = mLocalUrlById[lId];
        }
        // The extension test is case-sensitive, and an unknown id leaves an empty path, which
        // gives false.
        return lUrl.EndsWith(".avi") || lUrl.EndsWith(".mp4") || lUrl.EndsWith(".m4v");
    }

    public string GetVideo(string URL)
    {
        string lId = Path.GetFileNameWithoutExtension(URL);
        string lUrl = "";

        if (mLocalUrlById != null && mLocalUrlById.ContainsKey(lId))
        {
            lUrl = mLocalUrlById[lId];
        }

        // An empty string is returned when there is no file at the mapped path, including when the
        // id is unknown.
        if (!System.IO.File.Exists(lUrl))
        {
            Debug.LogWarning("No video for : " + lId);
            lUrl = "";
        }

        return lUrl;
    }

    public string GetFile(string pId)
    {
        // The input itself is returned when its id is not in the map.
        string lUrl = pId;
        string lId = Path.GetFileNameWithoutExtension(pId);

        if (mLocalUrlById != null && mLocalUrlById.ContainsKey(lId))
        {
            lUrl = mLocalUrlById[lId];
        }

        return lUrl;
    }
}
