// Stand-in for Unity's renderers, meshes, materials and other GPU-side holders: values are kept, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            // Any name gives a Shader here, made once and kept per name, while Unity returns null
            // for a shader it cannot find.
            if (!found.TryGetValue(name, out Shader s))
            {
                s = new Shader { name = name };
                found[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        internal Renderer owner;

        // The one material that Unity gives every primitive.
        internal static readonly Material Default = new Material(Shader.Find("Standard")) { name = "Default-Material" };

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<string, object>(source.props);
            enableInstancing = source.enableInstancing;
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }

        public Color color
        {
            get => props.TryGetValue("_Color", out object c) ? (Color)c : Color.white;
            set => props["_Color"] = value;
        }

        public Texture mainTexture
        {
            get => props.TryGetValue("_MainTex", out object t) ? (Texture)t : null;
            set => props["_MainTex"] = value;
        }

        public void SetColor(string name, Color value) => props[name] = value;
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public void SetBuffer(string name, ComputeBuffer value) => props[name] = value;
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => props[name] = value;
        public void SetInt(string name, int value) => props[name] = value;
        public void Clear() => props.Clear();
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        // Unity's rule: the first read gives this renderer its own copy (of the default material when it has none),
        // so changes don't reach other users of the material.
        public Material material
        {
            get
            {
                if (sharedMaterial == null || sharedMaterial.owner != this)
                {
                    Material source = sharedMaterial ?? Material.Default;
                    sharedMaterial = new Material(source) { name = source.name + " (Instance)", owner = this };
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        /// <summary>
        /// The block is dropped here, whereas Unity keeps it and uses its values over the
        /// material's when drawing this renderer.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public void SetPositions(Vector3[] newPositions) => Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; }

        public void Clear()
        {
        }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        internal MeshFilter owner;

        // Setting the vertices recalculates the bounds, as in Unity.
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        /// <summary>
        /// These arrays are handed out and kept as the very arrays given, while Unity's mesh
        /// properties return a fresh copy on each read. Unity also rejects triangles whose indices
        /// reach past the vertex count, which nothing checks here.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            triangles = new int[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            colors = new Color[0];
            bounds = new Bounds();
        }

        /// <summary>
        /// Normals stay as they were, whereas Unity computes them from the triangles and vertices.
        /// </summary>
        public void RecalculateNormals()
        {
        }

        /// <summary>
        /// The mesh stays readable here even when markNoLongerReadable is true, while Unity then
        /// frees the mesh's data from the CPU side, so later reads of it fail.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        // A primitive's mesh, reduced to the corners of its unit box (what bounds and colliders read).
        internal static Mesh Primitive(string name)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                corners[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            }
            return new Mesh { name = name, vertices = corners };
        }

        internal Mesh Copy()
        {
            return new Mesh
            {
                name = name + " Instance", m_Vertices = m_Vertices, triangles = triangles, normals = normals, tangents = tangents,
                uv = uv, uv2 = uv2, colors = colors, bounds = bounds
            };
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        // Unity's rule: reading gives this filter its own copy of a shared mesh, or a new empty mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null || m_Mesh.owner != this)
                {
                    m_Mesh = m_Mesh == null ? new Mesh() : m_Mesh.Copy();
                    m_Mesh.owner = this;
                }
                return m_Mesh;
            }
            set => sharedMesh = value;
        }
    }

    public static class Graphics
    {
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
        }
    }

    public class ComputeBuffer
    {
        public ComputeBuffer(int count, int stride)
        {
        }

        public void SetData(Array data)
        {
        }

        public void Release()
        {
        }
    }

    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class AnimationCurve
    {
        int keys;

        /// <summary>
        /// Returns how many keys were added before this one, whatever the time. Unity returns the
        /// new key's index in time order, and -1 when a key at that time already exists.
        /// </summary>
        public int AddKey(float time, float value) => keys++;
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
