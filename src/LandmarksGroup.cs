/*
 * Renders one department's landmarks as two meshes, link markers and names, that share a 32 by 32
 * texture holding each landmark's current alpha. CreateLandmarksGroup makes the object and stores
 * the array; Start builds the meshes and the texture through SetLandmarks, and afterwards
 * UpdateLandmarks is called each frame with the same array to rewrite the texture. Every landmark
 * becomes one quad whose four corners sit on its position and differ only by UV, and whose vertex
 * colour points at that landmark's texel, so pixel i of the texture drives quad i.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class LandmarksGroup : MonoBehaviour
{
    private Texture2D               mColorsInfo;
    private Renderer                mNamesRdr;
    private Renderer                mLinksRdr;
    private Landmark[]              mLandmarks;
    private Color[]                 mColors;
    private const string            pritetroPath = "http://media-server.example/App/Projets/";
    /// <summary>
    /// Only stores the array; nothing is built until Start runs, and the array must stay the one
    /// later passed to UpdateLandmarks so indices line up.
    /// </summary>
    public static LandmarksGroup CreateLandmarksGroup(string pDpt, Landmark[] pLandmark)
    {
        GameObject lRes = new GameObject( pDpt );
        LandmarksGroup lGroup = lRes.AddComponent<LandmarksGroup>();
        lGroup.mLandmarks = pLandmark;
        return lGroup;
    }



    void Start()
    {
        SetLandmarks(mLandmarks);
    }

    /// <summary>
    /// Builds the link and name meshes, then fills the texture red so every pixel has a value
    /// before the first UpdateLandmarks writes the real alphas.
    /// </summary>
    public void SetLandmarks(Landmark[] pLandmarks)
    {
        Vector3[] lWorldPoses = pLandmarks.Select(land => (land.worldPos)).ToArray();
        GenerateLinkObject(lWorldPoses);
        GenerateName(pLandmarks);

        // 32 × 32 without mipmaps gives 1024 pixels, matching the 1/32 steps used in the vertex
        // colours.
        mColorsInfo = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        mColors = mColorsInfo.GetPixels();
        for (int index = 0; index < mColors.Length; index++)
        {
            mColors[index] = Color.red;
        }
        mColorsInfo.SetPixels(mColors);
        mColorsInfo.Apply();
        UpdateLandmarks(pLandmarks);
    }

    /// <summary>
    /// Needs the texture, pixel array and both renderers that SetLandmarks creates, so it must not
    /// run before Start. Pixel i becomes grey at level alpha and the texture is rebound to both
    /// materials as _Infos; landmarks past index 1023 get no pixel.
    /// </summary>
    public void UpdateLandmarks(Landmark[] pLandmarks)
    {
        for (int i = 0; i < pLandmarks.Length; ++i)
        {
            if (i < mColors.Length)
            {
                mColors[i] = new Color(pLandmarks[i].alpha, pLandmarks[i].alpha, pLandmarks[i].alpha, 1.0f);
            }
        }

        mColorsInfo.SetPixels(mColors);
        mColorsInfo.Apply();
        mNamesRdr.material.SetTexture("_Infos", mColorsInfo);
        mLinksRdr.material.SetTexture("_Infos", mColorsInfo);
    }

    /// <summary>
    /// Builds a one-by-one quad lifted 0.05 above each position, with the landmarkOnGround material
    /// and per-quad values in the tangents.
    /// </summary>
    private void GenerateObjectOnGround(Vector3[] pPositions)
    {
        GameObject lObj = new GameObject("Ground");
        lObj.transform.SetParent(transform);
        MeshFilter lMeshFilter = lObj.AddComponent<MeshFilter>();
        MeshRenderer lMeshRenderer = lObj.AddComponent<MeshRenderer>();
        lMeshRenderer.material = Resources.Load<Material>("landmarkOnGround");


        Vector2 lGroundSize = new Vector2(0.5f, 0.5f);
        Vector3[] vertices = new Vector3[pPositions.Length * 4];
        Vector2[] uv = new Vector2[pPositions.Length * 4];
        Vector4[] tangents = new Vector4[pPositions.Length * 4];
        int[] triangles = new int[pPositions.Length * 3 * 2];
        int lCurVert = 0;
        int lCurIndex = 0;

        Vector3 lOffset0 = new Vector3(-lGroundSize.x, 0.05f, -lGroundSize.y);
        Vector3 lOffset1 = new Vector3(-lGroundSize.x, 0.05f, lGroundSize.y);
        Vector3 lOffset2 = new Vector3(lGroundSize.x, 0.05f, lGroundSize.y);
        Vector3 lOffset3 = new Vector3(lGroundSize.x, 0.05f, -lGroundSize.y);

        Vector2 lOffSetUV0 = new Vector2(0.0f, 0.0f);
        Vector2 lOffSetUV1 = new Vector2(0.0f, 1.0f);
        Vector2 lOffSetUV2 = new Vector2(1.0f, 1.0f);
        Vector2 lOffSetUV3 = new Vector2(1.0f, 0.0f);
        for (int i = 0; i < pPositions.Length; ++i)
        {
            vertices[lCurVert + 0] = pPositions[i] + lOffset0;
            uv[lCurVert + 0] = lOffSetUV0;

            vertices[lCurVert + 1] = pPositions[i] + lOffset1;
            uv[lCurVert + 1] = lOffSetUV1;

            vertices[lCurVert + 2] = pPositions[i] + lOffset2;
            uv[lCurVert + 2] = lOffSetUV2;

            vertices[lCurVert + 3] = pPositions[i] + lOffset3;
            uv[lCurVert + 3] = lOffSetUV3;

            // x steps through 128 columns, shifted by half a column (1/256) onto a texel centre.
            float xUV = (i % 128) / 128.00f + 1.0f / 256.0f;
            float yUV = ((i - i % 128) / 128.00f) + 1.0f / 256.0f;
            Vector3 info = new Vector3(xUV, yUV, 0.0f);

            tangents[lCurVert + 0] = info;
            tangents[lCurVert + 1] = info;
            tangents[lCurVert + 2] = info;
            tangents[lCurVert + 3] = info;



            triangles[lCurIndex++] = lCurVert + 0;
            triangles[lCurIndex++] = lCurVert + 1;
            triangles[lCurIndex++] = lCurVert + 2;
            triangles[lCurIndex++] = lCurVert + 0;
            triangles[lCurIndex++] = lCurVert + 2;
            triangles[lCurIndex++] = lCurVert + 3;

            lCurVert += 4;
        }

        Mesh mesh = new Mesh
        {
            vertices = vertices,
            uv = uv,
            triangles = triangles,
            tangents = tangents
        };
        lMeshFilter.mesh = mesh;
    }


    /// <summary>
    /// Every landmark gets a quad collapsed on its position; the four UV corners tell the corners
    /// apart, and every vertex carries the same tangent (0.2, 15).
    /// </summary>
    private void GenerateLinkObject(Vector3[] pPositions)
    {
        GameObject lObj = new GameObject("Links");
        lObj.transform.parent = transform;
        MeshFilter lMeshFilter = lObj.AddComponent<MeshFilter>();
        mLinksRdr = lObj.AddComponent<MeshRenderer>();
        mLinksRdr.material = Resources.Load<Material>("link");

        Vector2 lLinkInfo = new Vector2(0.2f, 15.0f);
        Vector3[] vertices = new Vector3[pPositions.Length * 4];
        Vector2[] uv = new Vector2[pPositions.Length * 4];
        Vector4[] tangents = new Vector4[pPositions.Length * 4];
        Color[] colors = new Color[pPositions.Length * 4];
        int[] triangles = new int[pPositions.Length * 3 * 2];
        int lCurVert = 0;
        int lCurIndex = 0;

        Vector2 lOffSetUV0 = new Vector2(0.0f, 0.0f);
        Vector2 lOffSetUV1 = new Vector2(0.0f, 1.0f);
        Vector2 lOffSetUV2 = new Vector2(1.0f, 1.0f);
        Vector2 lOffSetUV3 = new Vector2(1.0f, 0.0f);

        for (int i = 0; i < pPositions.Length; ++i)
        {
            Color lColorInfo = Color.white;
            
            // Texel centre for landmark i in the 32-wide texture: column i % 32 and row i / 32,
            // each plus half a texel (1/64). For i = 33 both r and g are 1/32 + 1/64 = 0.046875,
            // the centre of column 1, row 1, which is pixel 33 in GetPixels order.
            lColorInfo.r = (i % 32) / 32.00f + 1.0f / 64.0f;
            lColorInfo.g = Mathf.FloorToInt(i / 32.00f) / 32.00f + 1.0f / 64.0f;
            vertices[lCurVert + 0] = pPositions[i];
            uv[lCurVert + 0] = lOffSetUV0;
            colors[lCurVert + 0] = lColorInfo;

            vertices[lCurVert + 1] = pPositions[i];
            uv[lCurVert + 1] = lOffSetUV1;
            colors[lCurVert + 1] = lColorInfo;

            vertices[lCurVert + 2] = pPositions[i];
            uv[lCurVert + 2] = lOffSetUV2;
            colors[lCurVert + 2] = lColorInfo;

            vertices[lCurVert + 3] = pPositions[i];
            uv[lCurVert + 3] = lOffSetUV3;
            colors[lCurVert + 3] = lColorInfo;

            tangents[lCurVert + 0] = lLinkInfo;
            tangents[lCurVert + 1] = lLinkInfo;
            tangents[lCurVert + 2] = lLinkInfo;
            tangents[lCurVert + 3] = lLinkInfo;

            // Two triangles per quad, (0,1,2) and (0,2,3), in the same corner order as the UVs.
            triangles[lCurIndex++] = lCurVert + 0;
            triangles[lCurIndex++] = lCurVert + 1;
            triangles[lCurIndex++] = lCurVert + 2;
            triangles[lCurIndex++] = lCurVert + 0;
            triangles[lCurIndex++] = lCurVert + 2;
            triangles[lCurIndex++] = lCurVert + 3;

            lCurVert += 4;
        }

        Mesh mesh = new Mesh
        {
            vertices = vertices,
            uv = uv,
            triangles = triangles,
            tangents = tangents,
            colors = colors
        };
        lMeshFilter.mesh = mesh;
    }


    /// <summary>
    /// Same quad layout as the links, but the material takes the department's name image as its
    /// main texture and each quad's tangent holds that name's rectangle from LoadInfos. The
    /// department comes from the first landmark, so the array must be non-empty and all of one
    /// department, and every landmark id must appear in the info file or the lookup throws.
    /// </summary>
    private void GenerateName(Landmark[] pLandmarks)
    {
        GameObject lObj = new GameObject( "Names" );
        lObj.transform.parent = transform;
        MeshFilter lMeshFilter = lObj.AddComponent<MeshFilter>();
        mNamesRdr = lObj.AddComponent<MeshRenderer>();
        mNamesRdr.material = Resources.Load<Material>("landmark");

        string lNamesFile = "landmarkNames_" + pLandmarks[0].dpt + ".png";
        lNamesFile = MediaManager.GetInstance().GetFile(lNamesFile);
        mNamesRdr.material.mainTexture = TexturesUtils.TextureFromFile(lNamesFile);

        Dictionary<string, Vector4> lInfos = LoadInfos( pLandmarks[0].dpt );

        Vector3[] vertices = new Vector3[pLandmarks.Length * 4];
        Vector2[] uv = new Vector2[pLandmarks.Length * 4];
        Vector4[] tangents = new Vector4[pLandmarks.Length * 4];
        Color[] colors = new Color[pLandmarks.Length * 4];
        int[] triangles = new int[pLandmarks.Length * 3 * 2];
        int lCurVert = 0;
        int lCurIndex = 0;


        Vector2 lOffSetUV0 = new Vector2(0.0f, 0.0f);
        Vector2 lOffSetUV1 = new Vector2(0.0f, 1.0f);
        Vector2 lOffSetUV2 = new Vector2(1.0f, 1.0f);
        Vector2 lOffSetUV3 = new Vector2(1.0f, 0.0f);
        for (int i = 0; i < pLandmarks.Length; ++i)
        {
            Color lColorInfo = Color.white;
            // Same texel addressing as in GenerateLinkObject, so both meshes read the same pixel
            // for a landmark.
            lColorInfo.r = (i % 32) / 32.00f + 1.0f /64.0f;
            lColorInfo.g = Mathf.FloorToInt(i / 32.00f) / 32.00f + 1.0f / 64.0f;
            vertices[lCurVert + 0] = pLandmarks[i].worldPos;
            uv[lCurVert + 0] = lOffSetUV0;
            colors[lCurVert + 0] = lColorInfo;

            vertices[lCurVert + 1] = pLandmarks[i].worldPos;
            uv[lCurVert + 1] = lOffSetUV1;
            colors[lCurVert + 1] = lColorInfo;

            vertices[lCurVert + 2] = pLandmarks[i].worldPos;
            uv[lCurVert + 2] = lOffSetUV2;
            colors[lCurVert + 2] = lColorInfo;

            vertices[lCurVert + 3] = pLandmarks[i].worldPos;
            uv[lCurVert + 3] = lOffSetUV3;
            colors[lCurVert + 3] = lColorInfo;

            Vector4 lInfo = lInfos[pLandmarks[i].id];
            tangents[lCurVert + 0] = lInfo;
            tangents[lCurVert + 1] = lInfo;
            tangents[lCurVert + 2] = lInfo;
            tangents[lCurVert + 3] = lInfo;
            

            triangles[lCurIndex++] = lCurVert + 0;
            triangles[lCurIndex++] = lCurVert + 1;
            triangles[lCurIndex++] = lCurVert + 2;
            triangles[lCurIndex++] = lCurVert + 0;
            triangles[lCurIndex++] = lCurVert + 2;
            triangles[lCurIndex++] = lCurVert + 3;

            lCurVert += 4;
        }

        Mesh mesh = new Mesh
        {
            vertices = vertices,
            uv = uv,
            triangles = triangles,
            tangents = tangents,
            colors = colors
        };
        lMeshFilter.mesh = mesh;
    }


    /// <summary>
    /// Reads the department's _tex.txt: the first line is the texture width, each later line is
    /// id_a_b_c_d with four integers, all divided by that width. With width 2048, values 1024, 0,
    /// 256 and 32 give (0.5, 0, 0.125, 0.015625). A repeated id keeps its first line.
    /// </summary>
    private Dictionary<string, Vector4> LoadInfos(string pDpt)
    {
        Dictionary<string, Vector4> lInfosDic = new Dictionary<string, Vector4>();

        string lNamesInfo = pDpt + "_tex.txt";
		LoadingManager.SetSecondCompletion(0.0f);

        string[] lLines = System.IO.File.ReadAllLines( MediaManager.GetInstance().GetFile( lNamesInfo ) );

        float lWidthTexture = int.Parse( lLines[0] );
        for (int i = 1; i < lLines.Length; ++i )
        {
            string[] lInfos = lLines[i].Split('_');
            
            if (!lInfosDic.ContainsKey( lInfos[0] ) )
            {
                float x = int.Parse( lInfos[1] ) / lWidthTexture;
                float y = int.Parse( lInfos[2] ) / lWidthTexture;
                float z = int.Parse( lInfos[3] ) / lWidthTexture;
                float w = int.Parse( lInfos[4] ) / lWidthTexture;

                lInfosDic.Add( lInfos[0], new Vector4( x, y, z, w ) );
            }
        }

        return lInfosDic;
        
    }
}
