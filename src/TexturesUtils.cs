/*
 * Loads images from disk into textures and sprites, either at once or through a coroutine, and
 * shrinks image files in place. Each loader first tries the given path with .png appended, then
 * with .jpg, then the path as given. ConvertImage uses System.Drawing to scale an image down into
 * a bounding box while keeping its aspect ratio, then rewrites the same file with a JPEG or PNG
 * encoder.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using UnityEngine;
using UnityEngine.Networking;
using System.Drawing.Drawing2D;
using UnityEngine.UI;

public class TexturesUtils
{
    /// <summary>
    /// Returns pFile + ".png" if that exists, else pFile + ".jpg" if that exists, else pFile
    /// unchanged, so a path that already has its extension still resolves.
    /// </summary>
    static string FindImageFileWithoutExtension(string pFile)
    {
        string _fileToCheck = pFile + ".png";
        if (File.Exists(_fileToCheck))
        {
            return _fileToCheck;
        }
        _fileToCheck = pFile + ".jpg";
        if (File.Exists(_fileToCheck))
        {
            return _fileToCheck;
        }
        return pFile;
    }

    public static Texture2D TextureFromFile(string pFilepath)
    {
        pFilepath = FindImageFileWithoutExtension(pFilepath);
        if (!File.Exists(pFilepath))
        {
            return null;
        }
        var fileData = File.ReadAllBytes(pFilepath);
        // LoadImage resizes the texture to the decoded image, so the initial 1x1 size does not
        // matter.
        Texture2D tex = new Texture2D(1, 1);
        tex.filterMode = FilterMode.Trilinear;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.LoadImage(fileData);
        tex.Apply();
        return tex;
    }

    public static Sprite SpriteFromFile(string pFilepath)
    {
        pFilepath = FindImageFileWithoutExtension(pFilepath);
        if (!File.Exists(pFilepath))
        {
            return null;
        }
        var fileData = File.ReadAllBytes(pFilepath);
        // Unlike TextureFromFile, the wrap mode is left at its default here.
        Texture2D tex = new Texture2D(1024, 1024);
        tex.filterMode = FilterMode.Trilinear;
        tex.LoadImage(fileData);
        tex.Apply();
        // The sprite spans the whole texture with its pivot at the center.
        Sprite _sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        _sprite.name = Path.GetFileNameWithoutExtension(pFilepath);
        return _sprite;
    }

    /// <summary>
    /// Loads through a UnityWebRequest on a file URL, yielding once per frame until done. On
    /// success it assigns pImage if given and then calls callback; either may be null.
    /// </summary>
    public static IEnumerator SpriteFromFile_Coroutine(string pFilePath, UnityEngine.UI.Image pImage, Action<Sprite> callback)
    {
        pFilePath = FindImageFileWithoutExtension(pFilePath);
        var www = UnityWebRequestTexture.GetTexture("file:///" + pFilePath);
        www.SendWebRequest();
        while (!www.isDone)
        {
            yield return null;
        }
        // A failed request (a missing file) gives no sprite: the callback gets null.
        if (www.error != null)
        {
            www.Dispose();
            if (callback != null)
            {
                callback.Invoke(null);
            }
            yield break;
        }
        // The request is disposed only after its texture has been taken.
        Texture2D lTexture2D = ((DownloadHandlerTexture)www.downloadHandler).texture;
        www.Dispose();
        lTexture2D.filterMode = FilterMode.Trilinear;
        Sprite _sprite = Sprite.Create(lTexture2D, new Rect(0.0f, 0.0f, lTexture2D.width, lTexture2D.height), new Vector2(0.5f, 0.5f));
        _sprite.name = Path.GetFileNameWithoutExtension(pFilePath);
        if (pImage != null)
        {
            pImage.sprite = _sprite;
        }
        if (callback != null)
        {
            callback.Invoke(_sprite);
        }
    }

    /// <summary>
    /// Does nothing if the file is missing; the result overwrites filePath.
    /// </summary>
    static public void ConvertImage(string filePath, int maxWidth, int maxHeight, int quality = 90)
    {
        if (!File.Exists(filePath))
        {
            return;
        }

        Bitmap originalImage = (Bitmap)System.Drawing.Image.FromFile(filePath);

        int originalWitdh = originalImage.Width;
        int originalHeight = originalImage.Height;

        int newWidth = originalWitdh;
        int newHeight = originalHeight;

        // Width is checked first; if the width-fitted height still exceeds maxHeight, height
        // becomes the limit. Example: 4000x3000 into 1920x1080 gives 1920x1440, and since 1440 >
        // 1080 it becomes 1440x1080. An image within both limits keeps its size.
        if (originalWitdh > maxWidth)
        {
            newWidth = maxWidth;
            // Integer division, so the computed side is truncated.
            newHeight = originalHeight * newWidth / originalWitdh;
            if (newHeight > maxHeight)
            {
                newHeight = maxHeight;
                newWidth = newHeight * originalWitdh / originalHeight;
            }
        }
        else if (originalHeight > maxHeight)
        {
            newHeight = maxHeight;
            newWidth = newHeight * originalWitdh / originalHeight;
        }
        PixelFormat pixelFormat = PixelFormat.Format24bppRgb;
        // Only a case-sensitive ".png" ending gets the alpha format and the PNG encoder; any other
        // file is encoded as JPEG.
        if (filePath.EndsWith(".png"))
        {
            pixelFormat = PixelFormat.Format32bppPArgb;
        }
        Bitmap resizedImage = new Bitmap(newWidth, newHeight, pixelFormat);
        using (System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(resizedImage))
        {
            graph.CompositingQuality = CompositingQuality.HighQuality;
            graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graph.SmoothingMode = SmoothingMode.HighQuality;
            graph.DrawImage(originalImage, 0, 0, newWidth, newHeight);
        }

        System.Drawing.Imaging.ImageCodecInfo jpgInfo = GetEncoderInfo(ImageFormat.Jpeg);
        if (filePath.EndsWith(".png"))
        {
            jpgInfo = GetEncoderInfo(ImageFormat.Png);
        }
        System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
        var myEncoderParameters = new EncoderParameters(1);
        var myEncoderParameter = new EncoderParameter(myEncoder, (long)quality);
        myEncoderParameters.Param[0] = myEncoderParameter;

        // Image.FromFile keeps the source file locked, so the original is disposed before Save
        // overwrites that same path.
        originalImage.Dispose();
        resizedImage.Save(filePath, jpgInfo, myEncoderParameters);
        resizedImage.Dispose();
    }

    static private ImageCodecInfo GetEncoderInfo(ImageFormat format)
    {
        // Picks the codec whose FormatID matches the format's Guid, or null when none matches.
        return ImageCodecInfo.GetImageDecoders().SingleOrDefault(c => c.FormatID == format.Guid);

    }
}
