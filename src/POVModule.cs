using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Module principal de Navigation pour la gestion des API tiers et de la gestion de la navigation en mode humain
/// </summary>
public class POVModule : MonoBehaviour, IModule
{
    #region Initialization

    /// <summary>
    /// Executée à l'initialisation du moteur 4D VIA.
    /// </summary>
    public IEnumerator Setup(List<DataNode> pNode = null)
    {
        // Both managers are cached once here; UpdateModule casts the menu manager to
        // JalrobexMenuManager every frame, so the instance must be of that type.
        mCamMng = BaseApplication.GetInstance().CameraMgr;
        mMenuMng = BaseApplication.GetInstance().MenuMgr;

        // The pov folder sits beside the working directory, in its parent, so the saved file
        // depends on where the process was started.
        DirectoryInfo parentDir = Directory.GetParent(Directory.GetCurrentDirectory());
        filepath = Path.Combine(parentDir.FullName, "pov");

        Directory.CreateDirectory(filepath);

        filepath = Path.Combine(filepath, "pov.txt");
        if (!File.Exists(filepath))
        {
            // An empty file is created so that ReadOverrides can open it on first run without
            // raising a missing-file error.
            File.Create(filepath).Dispose();
        }

        camPositions = new Dictionary<string, Vector3>();

        // Overrides must be loaded before any lookup, because camPositionsOverides stays null
        // until ReadOverrides assigns it.
        ReadOverrides();

        // pNode is read without a null check, so calling Setup with its default argument throws
        // here.
        for (int i = 0; i < pNode.Count; i++)
        {
            if (pNode[i].MapObject != null)
                InitPosForURL(pNode[i].Url, pNode[i].MapObject.GetCamPositionToViewObject());
        }

        yield return null;
    }

    /// <summary>
    /// Permet de changer le mode(mode worldway, mode humain) d'un script à partir d'une intéro d'un numéro de paramètre passé en prarametre
    /// </summary>
    public bool SetMode(int pMode)
    {
        switch (pMode)
        {
            case 0:
                Activate();
                return true;
            case 1:
                Deactivate();
                return true;
            default:
                return false;
        }
    }
    #endregion

    public void UpdateModule()
    {
        if (Input.GetKeyUp(KeyCode.Space))
        {
            // Space saves the current camera position for the last changed URL and rewrites the
            // whole file at once.
            OverrideAndSavePosForURL(((JalrobexMenuManager)mMenuMng).LastChangedURL, mCamMng.GetPos());
        }
        else if (Input.GetKeyUp(KeyCode.Delete))
        {
            // Delete drops only the saved override; the default position from InitPosForURL stays
            // in effect.
            EraseOverridePosForURL(((JalrobexMenuManager)mMenuMng).LastChangedURL);
        }
    }

    private string filepath;
    private Dictionary<string, Vector3> camPositionsOverides;
    private Dictionary<string, Vector3> camPositions;

    private CameraManager mCamMng;
    private MenuManager mMenuMng;

    void Update()
    {
        this.UpdateModule();
    }

    #region Activation/Désactivation mode

    /// <summary>
    /// Activer le module
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);
    }


    /// <summary>
    /// Désactiver le module
    /// </summary>
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    #endregion

    /// <summary>
    /// Sets default camera vector for URL.
    /// </summary>
    /// <param name="url"></param>
    /// <param name="newCamPos"></param>
    public void InitPosForURL(string url, Vector3 newCamPos)
    {
        if (camPositions.ContainsKey(url))
        {
            camPositions[url] = newCamPos;
        }
        else
        {
            camPositions.Add(url, newCamPos);
        }
    }

    /// <summary>
    /// Sets new camera vector for URL.
    /// </summary>
    /// <param name="url"></param>
    /// <param name="newCamPos"></param>
    public void OverrideAndSavePosForURL(string url, Vector3 newCamPos)
    {
        // A null or empty URL is stored under "/", so the root page and a missing URL share one
        // entry.
        if (string.IsNullOrEmpty(url))
        {
            url = "/";
        }

        if (camPositionsOverides.ContainsKey(url))
        {
            camPositionsOverides[url] = newCamPos;
        }
        else
        {
            camPositionsOverides.Add(url, newCamPos);
        }

        WriteCamPosOverrides();

    }

    public void EraseOverridePosForURL(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            url = "/";
        }

        if (camPositionsOverides.ContainsKey(url))
            camPositionsOverides.Remove(url);

        WriteCamPosOverrides();
    }

    /// <summary>
    /// Gets Camera vector for URL.
    /// </summary>
    /// <param name="url"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public Vector3 GetPosForURL(string url, Vector3 defaultValue)
    {
        // A saved override always wins over the default computed at setup; defaultValue is
        // returned only when neither exists.
        if (camPositionsOverides.ContainsKey(url))
        {
            return camPositionsOverides[url];
        }
        else if (camPositions.ContainsKey(url))
        {
            return camPositions[url];
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Same lookup order as above; on a miss CamPos is zero and the result is false.
    /// </summary>
    public bool GetPosForURL(string url, out Vector3 CamPos)
    {
        CamPos = Vector3.zero;
        if (camPositionsOverides.ContainsKey(url))
        {
            CamPos = camPositionsOverides[url];
        }
        else if (camPositions.ContainsKey(url))
        {
            CamPos = camPositions[url];
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Loads the camera position overrides.
    /// </summary>
    private void ReadOverrides()
    {
        Dictionary<string, Vector3> tempDictionary = new Dictionary<string, Vector3>();

        // Handle any problems that might arise when reading the text
        try
        {
            using (StreamReader sr = new StreamReader(filepath))
            {
                // Each line holds a URL and three floats separated by whitespace, as written by
                // WriteCamPosOverrides.
                while (sr.Peek() >= 0) // while there is still something to read
                {
                    string line = sr.ReadLine().Trim(); // read line
                    if (line.Length > 0)
                    {
                        // float.Parse uses the current culture, and so does ToString when writing,
                        // so a file written under one decimal separator may not read back under
                        // another. A line that does not parse is logged and skipped.
                        try
                        {
                            Vector3 pos = new Vector3(
                                float.Parse(line.Split()[1].Trim()),
                                float.Parse(line.Split()[2].Trim()),
                                float.Parse(line.Split()[3].Trim())
                                );

                            // A repeated URL keeps its last position.
                            tempDictionary[line.Split()[0].Trim()] = pos;
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogError(e.Message);
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message);
        }

        // Any read error still leaves a non-null dictionary holding whatever was parsed up to the
        // failure.
        camPositionsOverides = new Dictionary<string, Vector3>(tempDictionary);
    }

    /// <summary>
    /// Writes the camera position overrides.
    /// </summary>
    public void WriteCamPosOverrides()
    {
        List<string> tempList = new List<string>();

        foreach (string url in camPositionsOverides.Keys)
        {
            tempList.Add(url + " " + camPositionsOverides[url].x.ToString() + " " + camPositionsOverides[url].y.ToString() + " " + camPositionsOverides[url].z.ToString());
        }

        // convert list to string with newlines.
        string textFileToString = string.Join("\n", tempList.ToArray());

        // write string to text file
        try
        {
            // The file is overwritten in full, so the dictionary in memory is the only source of
            // truth.
            using (StreamWriter sw = new StreamWriter(filepath))
            {
                sw.Write(textFileToString);
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    public void UpdateLanguage()
    {
    }
}
