/*
 * Static helpers for rectangle interpolation, QR code sprites, prefab instantiation that returns a
 * chosen component, text parsing of colors, vectors and durations, joining JSON string arrays, and
 * checks whether the pointer or a touch is over UI. The methods share no state. The prefab helpers
 * destroy the new instance again when it lacks the requested component.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Utils 
{
    /// <summary>
    /// Each of x, y, width and height is interpolated separately; Mathf.Lerp clamps pTime to 0..1.
    /// </summary>
    public static Rect RectLerp (Rect pBase, Rect pTarget, float pTime)
    {
        return new Rect (Mathf.Lerp (pBase.x, pTarget.x, pTime), Mathf.Lerp (pBase.y, pTarget.y, pTime), Mathf.Lerp (pBase.width, pTarget.width, pTime), Mathf.Lerp (pBase.height, pTarget.height, pTime));
    }

    public static Sprite StringToQRCode (string pStringToEncode, Color pBackgroundColor, Color pPixelColor, int pTargetResolution = 512)
    {
        var writer = new ZXing.BarcodeWriter();
        writer.Format = ZXing.BarcodeFormat.QR_CODE;
        writer.Options.Height = pTargetResolution;
        writer.Options.Width = pTargetResolution;
        writer.Options.Margin = 0;
        // The result is a bit matrix indexed [row, column], which is why it is read as [y, x]
        // below.
        var result = writer.Encode(pStringToEncode);

        Texture2D _resultTex = new Texture2D(pTargetResolution, pTargetResolution);
        for (int x = 0; x < pTargetResolution; ++x)
        {
            for (int y = 0; y < pTargetResolution; ++y)
            {
                // Texture y counts up from the bottom while the matrix row is used directly, so
                // matrix row 0 lands on the bottom pixel row.
                _resultTex.SetPixel (x, y, (result[y, x] ? pPixelColor : pBackgroundColor));
            }
        }
        _resultTex.Apply();

        return Sprite.Create (
            _resultTex, 
            new Rect (0, 0, pTargetResolution, pTargetResolution), 
            new Vector2 (0.5f, 0.5f)
        );
    }

    public static T CreateObjectWithComponent<T> (string pPrefab) where T : Component
    {
        // Resources.Load must find the prefab; if the component is missing, the instance is
        // destroyed and null is returned.
        GameObject _prefabInstance = UnityEngine.Object.Instantiate (Resources.Load<GameObject>(pPrefab));
        T _compInst = _prefabInstance.GetComponent<T>();
        if (_compInst != null)
        {
            return _compInst;
        }
        UnityEngine.Object.Destroy (_prefabInstance);
        return default(T);
    }

    /// <summary>
    /// Tries the prefab registered in ContentStyle.AllPrefabs first, then Resources. Returns the
    /// first component whose type is assignable to pType, so a base class or interface works, and
    /// go is the instance that holds it.
    /// </summary>
    public static object CreateObjectWithInterface (string pPrefab, Type pType, out GameObject go)
    {
        if (ContentStyle.AllPrefabs.ContainsKey (pPrefab))
        {
            go = UnityEngine.Object.Instantiate (ContentStyle.AllPrefabs[pPrefab]);
            foreach (Component _c in go.GetComponents<Component>())
            {
                if (pType.IsAssignableFrom (_c.GetType()))
                {
                    return _c;
                }
            }
            UnityEngine.Object.Destroy (go);
        }

        GameObject _prefab = Resources.Load<GameObject> (pPrefab);
        go = null;
        if (_prefab != null)
        {
            go = UnityEngine.Object.Instantiate (_prefab);
            foreach (Component _c in go.GetComponents<Component>())
            {
                if (pType.IsAssignableFrom (_c.GetType()))
                {
                    return _c;
                }
            }
            UnityEngine.Object.Destroy (go);
        }
        return null;
    }

    /// <summary>
    /// Parses "(r,g,b)" or "(r,g,b,a)" with 0-255 integers. Example: "(255,128,0)" gives r=1, g
    /// about 0.502, b=0 and alpha 255. A part that fails to parse becomes 0; with fewer than three
    /// parts r, g and b stay 0.
    /// </summary>
    public static Color Str2Color (string pColor)
    {
        pColor = pColor.Replace ("(", "").Replace (")", "");
        string[] lRGBValues = pColor.Split (',');
        int _r = 0;
        int _g = 0;
        int _b = 0;
        int _a = 1;
        if (lRGBValues.Length >= 3)
        {
            int.TryParse (lRGBValues[0], out _r);
            int.TryParse (lRGBValues[1], out _g);
            int.TryParse (lRGBValues[2], out _b);
        }
        if (lRGBValues.Length >= 4)
        {
            int.TryParse (lRGBValues[3], out _a);
        }
        else
        {
            _a = 255;
        }
        Color lColor = new Color (_r / 255f, _g / 255f, _b / 255f, _a / 255f);
        return lColor;
    }

    public static Vector3 Str2Vec3 (string pValue)
    {
        try
        {
            // Each component is parsed with the current culture; on failure dots become commas and
            // it is parsed again, which throws if it still fails. Fewer than three parts, a null
            // value or a failed parse all land in the catch and give Vector3.zero.
            string[] lValues = pValue.Replace ("(", "").Replace (")", "").Split (',');        
            float x;
            float y;
            float z;

            if (!float.TryParse (lValues[0], out x))
            {
                x = float.Parse (lValues[0].Replace (".", ","));
            }
            if (!float.TryParse (lValues[1], out y))
            {
                y = float.Parse (lValues[1].Replace (".", ","));
            }
            if (!float.TryParse (lValues[2], out z))
            {
                z = float.Parse (lValues[2].Replace (".", ","));
            }

            return new Vector3 (x, y, z);
        }
        catch (Exception e)
        {
            Debug.LogError ("Fail to parse to Vector3 : " + pValue + " => " + e.Message);
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Joins each element's Value with newlines and trims the whole result; a null or empty node
    /// gives an empty string.
    /// </summary>
    public static string CreateTextFromJSONTable (SimpleJSON.JSONNode pNode)
    {
        string _text = "";
        if (pNode != null)
        {            
            for (int _index = 0; _index < pNode.Count; _index++)
            {
                if (_index != 0)
                {
                    _text += "\n";
                }
                _text += pNode[_index].Value;
            }
        }
        return _text.Trim();
    }

    /// <summary>
    /// Keeps elements whose Value is not blank after trimming, but adds the untrimmed Value.
    /// </summary>
    public static List<string> CreateListFromJSONTable (SimpleJSON.JSONNode pNode)
    {
        List<string> _list = new List<string>();
        if (pNode != null)
        {            
            for (int _index = 0; _index < pNode.Count; _index++)
            {
                if (!string.IsNullOrEmpty (pNode[_index].Value.Trim()))
                {
                    _list.Add (pNode[_index].Value);
                }
            }
        }
        return _list;
    }

    /// <summary>
    /// A bare integer is taken as minutes. "2h30" gives 150 and "45min" gives 45. A day is
    /// 1440 minutes ("2 jours" gives 2880), and any other text throws.
    /// </summary>
    public static int StrDurationToMinutes(string value)
    {
        int duration=0;
        if (int.TryParse(value, out duration))
        {
            return duration;
        }
        // The 'h' test comes first, so any text containing h takes this branch; "2h" gives 120
        // because the part after h is empty.
        if (value.Contains("h")) // HH:MM
        {
            string[] _multipleValue = value.Split('h');
            duration = int.Parse(_multipleValue[0])*60;
            if (_multipleValue.Length >= 2 && !string.IsNullOrEmpty(_multipleValue[1]))
            {
                duration += int.Parse(_multipleValue[1]);
            }
        }
        else if (value.Contains("min") || value.Contains("m")) // In min : XX.
        {
            duration = int.Parse(value.Replace("min", "").Replace("m", ""));
        }
        else if (value.Contains("jour") || value.Contains("jours")) // In Days
        {
            duration = int.Parse(value.Replace("jours", "").Replace("jour", "")) * 1440;
        }
        else
        {
            throw new Exception("The key used for parsing isn't a duration key");
        }
        return duration;
    }


    /// <summary>
    /// Raycasts through the current EventSystem at the mouse position and returns true if any hit
    /// is on the layer named UI, then repeats the test for each active touch. EventSystem.current
    /// must exist.
    /// </summary>
    public static bool IsPointerOverUIObject()
    {
        var eventDataCurrentPosition = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        for (int _index = 0; _index < results.Count; _index++)
        {
            if (results[_index].gameObject.layer == LayerMask.NameToLayer("UI"))
            {
                return true;
            }
        }
        // Check also Touch Event
        for (int _t=0; _t<Input.touchCount; _t++)
        {
            if (IsTouchOverUIObject(Input.touches[_t]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same raycast as the mouse check, at one touch's position.
    /// </summary>
    public static bool IsTouchOverUIObject(Touch t)
    {
        var eventDataCurrentPosition = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(t.position.x, t.position.y);
        List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        for (int _index = 0; _index < results.Count; _index++)
        {
            if (results[_index].gameObject.layer == LayerMask.NameToLayer("UI"))
            {
                return true;
            }
        }
        return false;
    }
}
