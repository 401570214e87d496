/*
 * Reads a JSON list of towns from streaming assets, loads each town's picture and groups the
 * pictures by their cDptTag value. Each group is then packed into a 2048-by-2048 PNG atlas. Start
 * runs LoadInfos, which spreads the loading over frames and then starts SetNewTexture. For each
 * group, SetNewTexture writes the atlas and a text file giving every picture's commune id,
 * position and size. Without the JSON file no group is loaded and nothing is written.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Color = System.Drawing.Color;

public class GenerateImageLandmark : MonoBehaviour {

	private const string cLandmarkPrefab = "landmark_prefab";
	private const string cLandmarksFile = "json/landmarks_france.json";
	private const string cLandmarksSpriteFolder = "images/landmarks";

	private const string cCoordsTag = "coords";
    private const string cTextureTag = "picture";
    private const string cImportantTag = "important";
    private const string cPopTag = "population";
	private const string cRegionTag = "id_region";
	private const string cDptTag = "id_departement";
	private const string cCommuneIdTag = "id_commune";
	private const string cNameTag = "nom";

	/// <summary>
	/// Not used by this tool.
	/// </summary>
	private const int cNeighboursDistance = 15000;

    /// <summary>
    /// One loaded picture with the ids it was listed under; commune labels its line in the text
    /// file.
    /// </summary>
    struct LandInfo {
        public string region;
        public string dpt;
        public string commune;
        public Texture2D img;

        public LandInfo(string pRegion, string pDpt, string pCommune, Texture2D pImg) {
            this.region = pRegion;
            this.dpt = pDpt;
            this.commune = pCommune;
            this.img = pImg;
        }
    }

    /// <summary>
    /// Each list keeps JSON order, which is also the packing order.
    /// </summary>
    Dictionary<string, List<LandInfo>> mLandmarksByDpt = new Dictionary<string, List<LandInfo>>();
    // Use this for initialization
    void Start() {
        this.StartCoroutine(LoadInfos());
    }

    private System.Collections.IEnumerator LoadInfos() {
        Debug.Log("Load infos");
		string lLandPath = Path.Combine(Application.streamingAssetsPath, cLandmarksFile);
		if (File.Exists(lLandPath) ) {
			JSONNode lMain = JSON.Parse(File.ReadAllText(lLandPath));

			for ( int i = 0 ; i < lMain.Count ; i++ ) {
                string lRegion = lMain[i][cRegionTag].Value;
                string lDpt = lMain[i][cDptTag].Value;
                string lId = lMain[i][cCommuneIdTag].Value;
                
                // The group is added before its picture loads, so a group whose pictures all fail
                // still gets an empty atlas and a text file holding only the width.
                if (!mLandmarksByDpt.ContainsKey(lDpt)) {
                    mLandmarksByDpt.Add(lDpt, new List<LandInfo>());
                }


                string lImgPath = Path.Combine(Application.streamingAssetsPath, cLandmarksSpriteFolder);
                lImgPath = "E:\\Pritetro\\PritetroBase\\landmarks_all";
                lImgPath = Path.Combine(lImgPath, lMain[i][cTextureTag].Value);

                Texture2D lTex = TexturesUtils.TextureFromFile(lImgPath);
                if (lTex == null) {
                    Debug.Log(lImgPath);
                    // A missing image is logged and its town skipped.
                    yield return null;
                    continue;
                }

                LandInfo lInfo = new LandInfo(lRegion, lDpt, lId, lTex);
                mLandmarksByDpt[lDpt].Add(lInfo);

                // Every 200 entries progress is logged and a frame yielded; i = 400 of 1000 logs
                // 40.0%. Skipped entries never reach this check.
                if (i % 200 == 0) {
                    Debug.Log((i / (float)lMain.Count).ToString("0.0%"));
                    yield return null;
                }
            }
        }

        
        Debug.Log("Loading done");
        this.StartCoroutine(SetNewTexture());
    }

    private System.Collections.IEnumerator DisplayStats() {

        int lMax = int.MinValue;
        foreach (var lElt in mLandmarksByDpt) {
            // Summed widths times 20; for example, widths 30 and 50 give 1600.
            int lWidthTexture = lElt.Value.Sum(ld => ld.img.width) * 20;
            
            Debug.Log(string.Format("Dpt {0} \n Nb Pixels : {5} \n Total City : {1} \n Average : {2} \n Max : {3} \n Min {4} ",
                         lElt.Key, lElt.Value.Count
                         , lElt.Value.Select(ld => ld.img.width).Average(), lElt.Value.Select(ld => ld.img.width).Max(), lElt.Value.Select(ld => ld.img.width).Min(),
                        lWidthTexture));
            if ( lWidthTexture > lMax) {
                lMax = lWidthTexture;
            }
            yield return null;
        }
        Debug.Log("Max pixels : " + lMax);
}

    private System.Collections.IEnumerator SetNewTexture() {
        string lFolder = @"E:\Pritetro\PritetroBase\landmarks_pack\";

        foreach(var item in mLandmarksByDpt) {
            int lWidthTexture = 2048;
            using StreamWriter lSW = new StreamWriter(lFolder + item.Key + "_tex.txt");
            lSW.WriteLine(lWidthTexture);
            Texture2D lAtlas = new Texture2D(lWidthTexture, lWidthTexture, TextureFormat.RGBA32, false);
            int lPosX = 0;
            int lPosY = 0;
            

            foreach (LandInfo lInfo in item.Value) {
                Texture2D lTex = lInfo.img;
                // Pictures fill a row left to right, and one that would cross the 2048 edge starts
                // a new row 20 pixels higher at x = 0. For example, widths 1000, 1000 and 100 put
                // the third at (0, 20).
                if ( lPosX + lTex.width > lWidthTexture) {
                    lPosY += 20;
                    lPosX = 0;
                }
                lSW.WriteLine(lInfo.commune + "_" + lPosX + "_" + lPosY + "_" + lTex.width + "_" + lTex.height);
                for (int j = 0; j < lTex.height; j++) {
                    for (int i = 0; i < lTex.width; i++) {
                        lAtlas.SetPixel(lPosX + i, lPosY + j, lTex.GetPixel(i, j));
                    }
                }

                lPosX = lPosX + lTex.width;
            }
            lSW.Close();
            lAtlas.Apply();
            File.WriteAllBytes(lFolder + "landmarkNames_" + item.Key + ".png", lAtlas.EncodeToPNG());
            // Destroying the atlas after encoding releases each group's large texture before the
            // next group is built.
            Destroy(lAtlas);
            yield return null;
        }
        
        Debug.Log("done");
    }
}
