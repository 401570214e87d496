// Stand-in for FastObjImporter (reads a Wavefront .obj file into a Mesh), written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class FastObjImporter
{
    public static FastObjImporter Instance { get; } = new FastObjImporter();

    // Every face corner becomes its own vertex; polygons are fanned into triangles from their first corner.
    public Mesh ImportFile(string filePath)
    {
        var lPositions = new List<Vector3>();
        var lUvs = new List<Vector2>();
        var lNormals = new List<Vector3>();
        var lCorners = new List<Vector3Int>();
        var lTriangles = new List<int>();

        foreach (string lLine in File.ReadLines(filePath))
        {
            string[] lParts = lLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (lParts.Length == 0)
            {
                continue;
            }
            switch (lParts[0])
            {
                case "v":
                    lPositions.Add(new Vector3(ToFloat(lParts[1]), ToFloat(lParts[2]), ToFloat(lParts[3])));
                    break;
                case "vt":
                    lUvs.Add(new Vector2(ToFloat(lParts[1]), ToFloat(lParts[2])));
                    break;
                case "vn":
                    lNormals.Add(new Vector3(ToFloat(lParts[1]), ToFloat(lParts[2]), ToFloat(lParts[3])));
                    break;
                case "f":
                    int lFirst = lCorners.Count;
                    for (int i = 1; i < lParts.Length; i++)
                    {
                        string[] lIdx = lParts[i].Split('/');
                        lCorners.Add(new Vector3Int(ToIndex(lIdx, 0, lPositions.Count), ToIndex(lIdx, 1, lUvs.Count), ToIndex(lIdx, 2, lNormals.Count)));
                    }
                    for (int i = lFirst + 2; i < lCorners.Count; i++)
                    {
                        lTriangles.Add(lFirst);
                        lTriangles.Add(i - 1);
                        lTriangles.Add(i);
                    }
                    break;
            }
        }

        var lVertices = new Vector3[lCorners.Count];
        var lMeshUvs = new Vector2[lCorners.Count];
        var lMeshNormals = new Vector3[lCorners.Count];
        for (int i = 0; i < lCorners.Count; i++)
        {
            lVertices[i] = lPositions[lCorners[i].x];
            lMeshUvs[i] = lCorners[i].y >= 0 ? lUvs[lCorners[i].y] : Vector2.zero;
            lMeshNormals[i] = lCorners[i].z >= 0 ? lNormals[lCorners[i].z] : Vector3.zero;
        }

        Mesh lMesh = new Mesh();
        lMesh.vertices = lVertices;
        lMesh.uv = lMeshUvs;
        lMesh.normals = lMeshNormals;
        lMesh.triangles = lTriangles.ToArray();
        return lMesh;
    }

    static float ToFloat(string pText)
    {
        return float.Parse(pText, CultureInfo.InvariantCulture);
    }

    // OBJ indices start at 1; negative ones count back from the last element read so far. Absent gives -1.
    static int ToIndex(string[] pIdx, int pSlot, int pCount)
    {
        if (pSlot >= pIdx.Length || pIdx[pSlot].Length == 0)
        {
            return -1;
        }
        int lIndex = int.Parse(pIdx[pSlot], CultureInfo.InvariantCulture);
        return lIndex < 0 ? pCount + lIndex : lIndex - 1;
    }
}
