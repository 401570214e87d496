/*
 * Appends one line per user action to a daily text file in a Stats folder two levels above the
 * streaming assets path. Setup creates that folder. The consultation, simulation and mail entry
 * points each pass an action name to RegisterUserAction, which looks up the node by url and writes
 * a semicolon-separated line. The module's other interface methods do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
public class StatisticModule : MonoBehaviour, IModule {

    private string urlPrefix;

    public IEnumerator Setup(List<DataNode> pNode = null) {
        
        Directory.CreateDirectory (Path.GetDirectoryName (GetFilePath ()));

        yield break;
    }

    public void UpdateModule() {
    }

    // MODE =============================

    public void Activate () {
    }

    public void Deactivate () {
    }

    public bool SetMode (int pMode) {

        return true;
    }

    // USER ACTION =============================

    public void RegisterConsultation(string url)
    {
        RegisterUserAction(url, "consultation");
    }

    public void RegisterSimulation(string url)
    {
        RegisterUserAction(url, "simulation");
    }

    public void SendInfo(string url)
    {
        RegisterUserAction(url, "mail");
    }

    private void RegisterUserAction(string url, string actionTypeIdentifier)
    {
        string lName = "";
        DataNode lNode = DataManager.GetInstance().GetNode(url);
        string lNodeId = "";
        string lContentId = "";

        // An unknown url still logs a line, with an empty name, node id and content id.
        if (lNode != null)
        {
            lName = lNode.Name;
            lNodeId = lNode.Id;
            lContentId = lNode.ContentNode["id"];
        }
         
        // The field order is timestamp, node id, content id, url, action and name, separated by
        // semicolons.
        string lStatLine = DateTime.Now.ToString("yyyy/MM/dd-HH:mm:ss") + ";" + lNodeId + ";" + lContentId + ";" + url + ";";
        lStatLine += actionTypeIdentifier;
        lStatLine += ";" + lName;

        // The file is opened in append mode and closed after each line.
        using (StreamWriter lStream = new StreamWriter(GetFilePath(), true)) {
            lStream.WriteLine(lStatLine);
        }

    }

    private string GetFilePath()
    {
        // The file name uses the local date, so each day gets its own file.
        return Path.Combine(Application.streamingAssetsPath, "../../Stats/stats_" + DateTime.Now.ToString("yyyyMMdd")+ ".txt");
    }

    public void UpdateLanguage() {
    }
}
