/*
 * Polls each configured URL, reads flat key:true/false pairs from the responses into a dictionary,
 * and repeats every 600 seconds; GetInfoIfExists answers lookups from that dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class OpenCloseModule : MonoBehaviour, IModule
{
    private Dictionary<string, bool> mInfosDic = new Dictionary<string, bool>();

	public bool SetMode(int i)
    {
        return true; // Restart module if return true
    }

    public void UpdateModule()
    {
        
	}


    public IEnumerator Setup( List< DataNode > pNode = null )
    {
		// Starts the polling without waiting, so lookups return false until the first response is
		// parsed.
		StartCoroutine(DownloadInfo ());
        yield break;
    }

    /// <summary>
    /// Returns whether id is known; result stays false when it is not.
    /// </summary>
    public bool GetInfoIfExists( string id, out bool result )
    {
        result = false;
        if( mInfosDic.ContainsKey( id ) )
        {
            result = mInfosDic[id];
            return true;
        }
        return false;
    }

    private IEnumerator DownloadInfo()
    {
        List<string> lList = ConfigurationManager.GetOpenCloseUrl();
        for ( int i = 0; i < lList.Count; ++i )
        {
            UnityWebRequest lWWW = UnityWebRequest.Get(lList[i]);

            yield return lWWW.SendWebRequest();
            if (lWWW.error == null)
            {
                UpdateOpen(lWWW.downloadHandler.text);
            }
            else
            {
                Debug.LogError(string.Format("Error with url : {0} (Error : {1})", lList[i], lWWW.error));
            }
            lWWW.Dispose();
        }
        // After the wait a new coroutine starts and this one ends, so polling repeats
        // indefinitely.
        yield return new WaitForSeconds(600);

        StartCoroutine(DownloadInfo());
    }

    public void Activate()
    {
    }

    public void Deactivate()
    {
    }

    /// <summary>
    /// Strips braces, quotes and line breaks, splits on commas and then on colons; only pieces with
    /// exactly one colon count, and a value is true only when it reads true. For
    /// {"a":true,"b":false} the dictionary gets a as true and b as false; a value containing a
    /// colon is skipped.
    /// </summary>
    private void UpdateOpen(string text)
    {
        text = DecodeEncodedNonAsciiCharacters(text);
        try
        {
            string[] lOpenClose = DecodeEncodedNonAsciiCharacters(text).Replace("{","").Replace("}","").Split(',');
            foreach(string lPair in lOpenClose)
            {
                string[] lSplit = lPair.Replace("\"","").Replace("\n","").Replace("\r","").Split(':');
                if(lSplit.Length == 2)
                {
                    if(mInfosDic.ContainsKey(lSplit[0]) == false)
                    {
                        mInfosDic.Add(lSplit[0],false);
                    }
                    mInfosDic[lSplit[0]] = (lSplit[1] == "true");
                }
            }
        }
        catch( System.Exception e )
        {
            Debug.LogError(e.Message);
        }
    }

    static string DecodeEncodedNonAsciiCharacters(string value)
    {
        return System.Text.RegularExpressions.Regex.Replace(
            value,
            @"\\u(?<Value>[a-zA-Z0-9]{4})",
            m =>
            {
                return((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString();
            });
    }
    public void UpdateLanguage()
    {
        
    }
}
