/*
 * Addresses the square cells of a quad tree with string idents. The first character stands for the
 * root and each later character from 0 to 3 picks a child, so the ident length is the level and
 * idents of length depth are leaves. GetAABB rebuilds a cell's bounds from the root bounds and the
 * ident, and SqrDistance measures from a point to that box.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// A simple way to create a 2D AABB quad tree for our application.
public class QuadTree
{
    Bounds rootAABB;
    Dictionary<string, float> cache;
    Queue<string> cachedIdents;
    int maxCacheCount;
    int depth;

    public QuadTree(Bounds bounds, int treeDepth, int maxCached = 1000)
    {
        rootAABB = bounds;
        cache = new Dictionary<string, float>(maxCached);
        cachedIdents = new Queue<string>(maxCached);
        maxCacheCount = maxCached;
        depth = treeDepth;
    }

    public string[] GetChildren(string ident)
    {
        string[] children = new string[] { ident + "0", ident + "1", ident + "2", ident + "3" };
        return children;
    }

    public string GetChild(string ident, int i)
    {
        return ident + i.ToString();
    }

    public bool IsLeaf(string ident)
    {
        return ident.Length == depth;
    }

    public int GetLevel(string ident)
    {
        return ident.Length;
    }

    public float SqrDistance_deprec(string ident, Vector3 p)
    {
        if (!cache.ContainsKey(ident))
        {
            if (cachedIdents.Count >= maxCacheCount)
            {
                // The cache is evicted first-in first-out: when it is full, the oldest cached
                // ident is dropped before a new one is added.
                cache.Remove(cachedIdents.Dequeue());
            }
            float dist = GetAABB(ident).SqrDistance(p);
            cachedIdents.Enqueue(ident);
            cache.Add(ident, dist);
        }
        return cache[ident];
    }
    public float SqrDistance(string ident, Vector3 p)
    {
        return GetAABB(ident).SqrDistance(p);
    }

    public Bounds GetAABB(string ident)
    {
        float xsize = rootAABB.size.x; // let's assume quad tree's width and height are the same.
        // The side halves with each level, so a root side of 8 gives 4 for an ident of length 2.
        float size = xsize / Mathf.Pow(2, ident.Length - 1);
        float x = rootAABB.center.x;
        float y = rootAABB.center.y;
        float z = rootAABB.center.z;

        // Index 0 is the root character and is skipped.
        for (int i = 1; i < ident.Length; i++)
        {
            char c = ident[i];
            // The offset is a quarter of the parent's side. With a root of side 8 at the origin,
            // ident "02" at i=1 moves x and z by 2, giving centre (2, y, 2) and side 4. Children 0
            // and 1 lie at lower x, and children 0 and 2 lie at higher z.
            float psize = xsize * Mathf.Pow(0.5f, i + 1);
            if (c == '0')
            {
                x -= psize;
                z += psize;
            }
            else if (c == '1')
            {
                x -= psize;
                z -= psize;
            }
            else if (c == '2')
            {
                x += psize;
                z += psize;
            }
            else
            {
                x += psize;
                z -= psize;
            }
        }
        
        // The height and the y centre are kept from the root, so only x and z are subdivided.
        return new Bounds(new Vector3(x, y, z), new Vector3(size, rootAABB.size.y, size));
    }
}
