/*
 * Wraps a prefab holding one text. Create instantiates it, and SetDescription finds the
 * DescriptionText child on each call before setting it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DescriptionBloc : MonoBehaviour
{
    private const string cDescriptionBlocPrefab = "DescriptionBloc";
    private Text mDescTxt;

    public static DescriptionBloc Create()
    {
        return Utils.CreateObjectWithComponent<DescriptionBloc>(cDescriptionBlocPrefab);
    }

    private void FindAndLinkObjects()
    {
        mDescTxt = transform.Find("DescriptionText").GetComponent<Text>();
    }

    public void SetDescription(string pTxt)
    {
        FindAndLinkObjects();
        mDescTxt.text = pTxt;
    }
}
