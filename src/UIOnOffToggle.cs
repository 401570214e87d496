using System;
using UnityEngine;
using UnityEngine.UI;

// Two-state switch (the home screen's summer/winter toggle): each click of its Button raises
// ValueChanged; the listener (SwitchSeason) holds the state and shows it.
[RequireComponent(typeof(Button))]
public class UIOnOffToggle : MonoBehaviour
{
    public event EventHandler ValueChanged;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() => ValueChanged?.Invoke(this, EventArgs.Empty));
    }
}
