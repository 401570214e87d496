/*
 * Shows, hides or toggles a child object named Credits, which is looked up once in Awake, and
 * hides it again every time this component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccueilScript : MonoBehaviour
{
    private GameObject credits;
    
    // Use this for initialization
    void Awake()
    {
        credits = transform.Find("Credits").gameObject;
    }

    private void OnEnable()
    {
        hideCredits();
    }


    public void showCredits()
    {
        credits.SetActive(true);
    }

    public void hideCredits()
    {
        credits.SetActive(false);
    }

    public void toggleCredits()
    {
        if (credits.activeSelf)
        {
            credits.SetActive(false);
        }
        else
        {
            credits.SetActive(true);
        }
    }
}
