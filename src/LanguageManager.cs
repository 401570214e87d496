/*
 * Loads a semicolon-separated translation table once, on first access to the singleton, into one
 * dictionary of key to text per language column, and serves lookups for the current language. The
 * row whose first cell is "Key" names the language columns; every other row with at least two
 * cells gives a key and one translation per column. SetLanguage switches the current language and
 * then asks every module and the menu manager to refresh.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using System.Linq;

public class LanguageManager
{
    static LanguageManager mInstance = null;

    private Dictionary<string, Dictionary<string, string>> mKeyAndTradByLanguage = new Dictionary<string, Dictionary<string, string>>();

    private string mCurrentLanguage = "fr";

    /// <summary>
    /// singleton
    /// </summary>
    /// <returns></returns>
    public static LanguageManager GetInstance()
    {
        if (mInstance == null)
            mInstance = new LanguageManager();

        return mInstance;
    }

    private LanguageManager()
    {
        string[] lLines = File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, "Traductions.csv"));

        // For reading
        Dictionary<int, string> lIdxAndLanguage = new Dictionary<int, string>();
        for (int i = 0; i < lLines.Length; ++i)
        {
            string[] content = lLines[i].Split(';');

            // Lines without a ';' are skipped, which covers blank lines.
            if (content.Length > 1)
            {
                // Repère la ligne des keys
                if (content[0] == "Key")
                {
                    for (int j = 1; j < content.Length; j++)
                    {
                        mKeyAndTradByLanguage.Add(content[j], new Dictionary<string, string>());
                        lIdxAndLanguage.Add(j, content[j]);
                    }
                }
                else
                {
                    // Relies on the header row having been read earlier and on each row having no
                    // more cells than the header; a repeated key in one column throws from Add.
                    for (int j = 1; j < content.Length; j++)
                    {
                        mKeyAndTradByLanguage[lIdxAndLanguage[j]].Add(content[0], content[j]);
                    }
                }

            }
        }
    }

    public static string CurrentLanguage
    {
        get { return GetInstance().mCurrentLanguage; }
    }

    /// <summary>
    /// Retrieves the value of a key from the language dictionary
    /// </summary>
    /// <param name="pKey"></param>
    /// <returns></returns>
    public static string GetValue(string pKey)
    {
        if (GetInstance().mKeyAndTradByLanguage.ContainsKey(CurrentLanguage))
        {
            if (GetInstance().mKeyAndTradByLanguage[CurrentLanguage].ContainsKey(pKey))
                return GetInstance().mKeyAndTradByLanguage[CurrentLanguage][pKey];
            // A missing key yields an empty string, not the key itself, so untranslated text shows
            // as blank.
            return "";
        }
        else
        {
            Debug.LogError("La langue n'est pas définie ! " + CurrentLanguage);
            return "";
        }
    }

    /// <summary>
    /// Sets the language
    /// </summary>
    /// <param name="language"></param>
    public void SetLanguage(string language)
    {
        // The language must exist both as a CSV column and in the configured language list;
        // otherwise the call does nothing and the current language stays.
        if(mKeyAndTradByLanguage.ContainsKey(language) && 
           ConfigurationManager.GetLanguages().Contains(language))
        {
            // Update all modules when a new language is selected
            mCurrentLanguage = language;
            var lModules = BaseApplication.GetInstance().GetModules();
            foreach (IModule lModule in lModules)
            {
                lModule.UpdateLanguage();
            }

            // Update MenuManager
            BaseApplication.GetInstance().MenuMgr.UpdateLanguage();

            Debug.Log("new language used is : " + language);
        }
    }
}
