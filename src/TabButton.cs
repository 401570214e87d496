/*
 * Tab header button whose url lives on its TabPanelController instead of the base field, so the
 * click listener from AbstractButton.Start reads the panel's currentUrl at click time.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabButton : AbstractButton {
    public TabPanelController tabContent;
    public Text title;
    public Color backgroundColorSelected;
    public Color backgroundColor;
    public Color textColorSelected;
    public Color textColor;

    [SerializeField]
    private bool _pressed;
    /// <summary>
    /// The setter repaints only when the value changes, so the serialized initial _pressed is not
    /// painted until a different value is assigned.
    /// </summary>
    public bool pressed
    {
        get
        {
            return _pressed;
        }
        set
        {
            // Don't do anything if the value is the same as our saved one.
            if (value != _pressed)
            {
                _pressed = value;
                changeState(_pressed);
            }
        }
    }

    public override string url
    {
        get
        {
            return tabContent.currentUrl;
        }
        set
        {
            tabContent.currentUrl = value;
        }
    }

    /// <summary>
    /// Swaps both the Image background and the title text between the selected and plain color
    /// pairs.
    /// </summary>
    private void changeState(bool pressed)
    {
        if (pressed)
        {
            GetComponent<Image>().color = backgroundColorSelected;
            title.color = textColorSelected;
        }
        else
        {
            GetComponent<Image>().color = backgroundColor;
            title.color = textColor;
        }
    }
}
