using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Abstract class for managing buttons.
/// </summary>
[RequireComponent(typeof(Button))]
public class AbstractButton : MonoBehaviour
{

    /// <summary>
    /// The manager is used for navigating between tabs.
    /// </summary>
    public MenuManager manager;

    /// <summary>
    /// The url associated with this button. 
    /// </summary>
    [SerializeField] private string _url;

    /// <summary>
    /// The options that can be passed on while navigating between the tabs.
    /// </summary>
    public Dictionary<string, string> options;

    /// <summary>
    /// The UI Button component of this button.
    /// </summary>
    protected Button button;

    /// <summary>
    /// The url navigated to when this button is clicked.
    /// </summary>
    public virtual string url
    {
        get
        {
            return _url;
        }
        set
        {
            _url = value;
        }
    }

    /// <summary>
    /// This function will initialize the object, it should be called by any of the implementing class
    /// during the Start method.
    /// </summary>
    public virtual void Start()
    {
        // Start can be called by subclasses and again by Unity, so existing click listeners are
        // cleared first and one click never navigates twice.
        button = gameObject.GetComponent<Button>();
        // Navigation goes through the application's MenuMgr; the serialized manager field is not
        // used for it.
        this.button.onClick.RemoveAllListeners();
        this.button.onClick.AddListener(
            delegate ()
            {
                // The url is read at click time, not captured here, so a subclass override such as
                // TabButton's sees the current value.
                BaseApplication.GetInstance().MenuMgr.NavigateTo(url);

            }
        );
    }
}
