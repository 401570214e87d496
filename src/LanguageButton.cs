using UnityEngine;
using UnityEngine.UI;

// A language choice of the home screen: a click of its Button switches the kiosk to that language
// (one of config.json's "languages"; LanguageManager refuses any other).
[RequireComponent(typeof(Button))]
public class LanguageButton : MonoBehaviour
{
    public string language;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() => LanguageManager.GetInstance().SetLanguage(language));
    }
}
