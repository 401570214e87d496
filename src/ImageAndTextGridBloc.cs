/*
 * Builds one ImageAndTextBloc child per dictionary entry: the key becomes the caption and the
 * value the sprite. New children are appended and earlier ones are not cleared.
 */
using System.Collections.Generic;
using UnityEngine;

public class ImageAndTextGridBloc : MonoBehaviour
{
    private const string cImageAndTextGridBlocPrefab = "ImageAndTextGridBloc";

    public static ImageAndTextGridBloc Create()
    {
        return Utils.CreateObjectWithComponent<ImageAndTextGridBloc>(cImageAndTextGridBlocPrefab);
    }

    public void SetInfos(Dictionary<string, Sprite> pInfos)
    {
        foreach (var info in pInfos)
        {
            ImageAndTextBloc bloc = ImageAndTextBloc.Create();
            bloc.transform.SetParent(this.transform);
            bloc.SetInfos(info.Value, info.Key);

        }
    }
}
