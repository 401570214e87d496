using UnityEngine;

/// <summary>
/// Base class for menu navigation. Subclasses keep CurrentUrl up to date.
/// </summary>
public abstract class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Current url used by the menu
    /// </summary>
    public string CurrentUrl { get; protected set; }

    /// <summary>
    /// Setup the menu manager
    /// </summary>
    public abstract void Setup();

    /// <summary>
    /// Navigation can be driven either by a url or directly by a DataNode.
    /// </summary>
    public abstract void NavigateTo(string url);

    public abstract void NavigateTo(DataNode pNode);

    public abstract void OnTouchClick(Vector2 pPosition);

    public abstract void LockAll();
    public abstract void UnlockAll();

    public abstract void UpdateLanguage();
}
