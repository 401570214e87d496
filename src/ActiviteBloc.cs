/*
 * Fills a container with one entry per activity code. Each call first clears the earlier entries,
 * then builds an ActivityEntry prefab for each code, loads its pictogram from the media folder,
 * and labels it from a fixed code-to-name table.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ActiviteBloc : MonoBehaviour
{
    public GameObject activiteEntries;
    public static Dictionary<string, string> activityName = new Dictionary<string, string>()
    {
        { "chientraineau", "Chien de traîneau" },
        { "randovelo", "Randonnée en VTT" }
    };
    private string resourcesFolder = "pictogrammes/";

    public void setActivite(string[] activites)
    {
        foreach(Transform childTransform in activiteEntries.transform)
            Destroy(childTransform.gameObject);

        foreach(string s in activites)
        {
            GameObject entry = Object.Instantiate(Resources.Load<GameObject>("ActivityEntry"));
            // The icon path gets no file extension. For example, "randovelo" looks up MediaFolder
            // + "pictogrammes/activite_randovelo".
            entry.GetComponentInChildren<Image>().sprite = TexturesUtils.SpriteFromFile(MediaManager.GetInstance().MediaFolder + resourcesFolder + "activite_" + s);

            // A code missing from the table still gets its icon but a blank label.
            if (activityName.ContainsKey(s))
                entry.GetComponentInChildren<Text>().text = activityName[s];
            else
                entry.GetComponentInChildren<Text>().text = "";

            entry.transform.SetParent(activiteEntries.transform);
        }
    }
}
