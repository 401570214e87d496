/*
 * Holds a tab panel's current and default url and its TabButton, whose url property reads and
 * writes currentUrl.
 */
using UnityEngine;

public class TabPanelController : MonoBehaviour
{
    public string currentUrl;
    public string defaultUrl;
    public TabButton tabButton;
}
