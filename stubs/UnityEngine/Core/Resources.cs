// Stand-in for UnityEngine.Resources: loads <cwd>/Assets/Resources (JSON .prefab, .png/.jpg, .mat, .ttf); missing -> null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        // The same asset object for the same path and type, as in Unity.
        internal static Object Load(string path, Type type)
        {
            string file = Path.Combine(Application.dataPath, "Resources", path);
            string key = type.Name + "|" + file;
            if (s_Cache.TryGetValue(key, out Object o) && o)
            {
                return o;
            }
            o = LoadFile(file, type);
            if (o != null)
            {
                s_Cache[key] = o;
            }
            return o;
        }

        static Object LoadFile(string file, Type type)
        {
            string name = Path.GetFileName(file);
            if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab"))
            {
                return PrefabLoader.Load(file + ".prefab", name);
            }
            string image = File.Exists(file + ".png") ? file + ".png" : File.Exists(file + ".jpg") ? file + ".jpg" : null;
            // Any .png or .jpg loads as a Texture2D, or as a Sprite over the whole image with a
            // centred pivot; in Unity a Sprite loads only from a texture imported as one, and its
            // rect and pivot come from the import settings.
            if (image != null && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                Texture2D tex = new Texture2D(2, 2);
                ImageConversion.LoadImage(tex, File.ReadAllBytes(image));
                tex.name = name;
                if (type != typeof(Sprite))
                {
                    return tex;
                }
                Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type.IsAssignableFrom(typeof(Material)) && File.Exists(file + ".mat"))
            {
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file + ".mat"));
                // Only the shader name is read from the file; the material's colours, textures and
                // other properties stay at their defaults, unlike a Unity material asset, which
                // loads with all its saved properties.
                return new Material(Shader.Find(doc.RootElement.GetProperty("shader").GetString())) { name = name };
            }
            if (type.IsAssignableFrom(typeof(Font)) && File.Exists(file + ".ttf"))
            {
                // No font data is read: the file only has to exist, and the Font gets just its
                // name.
                return new Font(name);
            }
            return null;
        }

        /// <summary>
        /// Nothing is unloaded and the cache keeps every loaded asset; Unity frees assets that
        /// nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    // Builds a prefab asset from the JSON form of DESIGN.md: objects, components, "@path" references,
    // "res:Name" resources and inspector listeners.
    static class PrefabLoader
    {
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static GameObject Load(string file, string name)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
            return GameObject.BuildNotLive(() =>
            {
                List<(Component, JsonElement)> comps = new List<(Component, JsonElement)>();
                GameObject root = Build(doc.RootElement, null, comps, name);
                foreach ((Component c, JsonElement e) in comps)
                {
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        if (p.Name != "type")
                        {
                            Set(root, c, p.Name, p.Value);
                        }
                    }
                }
                return root;
            });
        }

        static GameObject Build(JsonElement e, Transform parent, List<(Component, JsonElement)> comps, string name)
        {
            GameObject go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : name);
            go.transform.SetParentRaw(parent);
            if (e.TryGetProperty("active", out JsonElement a))
            {
                go.m_Active = a.GetBoolean();
            }
            if (e.TryGetProperty("layer", out JsonElement l))
            {
                go.layer = l.GetInt32();
            }
            if (e.TryGetProperty("components", out JsonElement cs))
            {
                foreach (JsonElement c in cs.EnumerateArray())
                {
                    Type t = FindType(c.GetProperty("type").GetString());
                    if (t == null)
                    {
                        Debug.LogError("Prefab " + name + ": unknown component type " + c.GetProperty("type").GetString());
                        continue;
                    }
                    comps.Add((go.m_Components.Find(x => x.GetType() == t) ?? go.AddComponent(t), c));
                }
            }
            if (e.TryGetProperty("children", out JsonElement ch))
            {
                foreach (JsonElement k in ch.EnumerateArray())
                {
                    Build(k, go.transform, comps, "GameObject");
                }
            }
            return go;
        }

        static Type FindType(string name)
        {
            if (!s_Types.TryGetValue(name, out Type t))
            {
                Assembly engine = typeof(Component).Assembly;
                t = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a == engine || a.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name))
                    .SelectMany(a => a.GetTypes())
                    .FirstOrDefault(x => typeof(Component).IsAssignableFrom(x) && x.Name == name);
                s_Types[name] = t;
            }
            return t;
        }

        // A property (any access), else a field, up the class chain.
        static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (int pass = 0; pass < 2; pass++)
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    MemberInfo m = pass == 0 ? t.GetProperty(name, flags) : t.GetField(name, flags);
                    if (m != null)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        static void Set(GameObject root, Component c, string key, JsonElement v)
        {
            MemberInfo m = FindMember(c.GetType(), key);
            if (m == null && c is EventTrigger trigger && Enum.TryParse(key, out EventTriggerType id))
            {
                EventTrigger.Entry entry = new EventTrigger.Entry { eventID = id };
                trigger.triggers.Add(entry);
                AddListeners(root, entry.callback, v);
                return;
            }
            if (m == null)
            {
                Debug.LogError("Prefab " + root.name + ": " + c.GetType().Name + " has no member " + key);
                return;
            }
            Type type = m is PropertyInfo pi ? pi.PropertyType : ((FieldInfo)m).FieldType;
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                AddListeners(root, (UnityEventBase)(m is PropertyInfo p ? p.GetValue(c) : ((FieldInfo)m).GetValue(c)), v);
                return;
            }
            object value = Convert(root, v, type);
            if (m is PropertyInfo prop)
            {
                prop.SetValue(c, value);
            }
            else
            {
                ((FieldInfo)m).SetValue(c, value);
            }
        }

        static object Convert(GameObject root, JsonElement v, Type t)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return v.GetBoolean();
                case JsonValueKind.Number:
                    return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
                case JsonValueKind.String:
                    string s = v.GetString();
                    if (s.StartsWith("@"))
                    {
                        return Ref(root, s, t);
                    }
                    if (s.StartsWith("res:"))
                    {
                        return Resources.Load(s.Substring(4), t);
                    }
                    return s;
                case JsonValueKind.Array:
                    float[] f = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                    if (t == typeof(Vector2))
                    {
                        return new Vector2(f[0], f[1]);
                    }
                    if (t == typeof(Vector3))
                    {
                        return new Vector3(f[0], f[1], f[2]);
                    }
                    if (t == typeof(Vector4))
                    {
                        return new Vector4(f[0], f[1], f[2], f[3]);
                    }
                    return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
            }
            return null;
        }

        // "@a/b": the object at that path from the root ("@" is the root), as the wanted type.
        static object Ref(GameObject root, string s, Type t)
        {
            Transform tr = s.Length == 1 ? root.transform : root.transform.Find(s.Substring(1));
            if (tr == null)
            {
                Debug.LogError("Prefab " + root.name + ": no object at " + s);
                return null;
            }
            if (t == typeof(GameObject))
            {
                return tr.gameObject;
            }
            return t.IsInstanceOfType(tr) ? tr : tr.gameObject.GetComponent(t);
        }

        // Each entry: "@path:Type.Method" or "@path:Type.Method(arg)".
        static void AddListeners(GameObject root, UnityEventBase ev, JsonElement list)
        {
            foreach (JsonElement item in list.EnumerateArray())
            {
                string spec = item.GetString();
                int colon = spec.IndexOf(':');
                string rest = spec.Substring(colon + 1);
                string arg = null;
                int paren = rest.IndexOf('(');
                if (paren >= 0)
                {
                    arg = rest.Substring(paren + 1, rest.LastIndexOf(')') - paren - 1);
                    rest = rest.Substring(0, paren);
                }
                int dot = rest.LastIndexOf('.');
                string typeName = rest.Substring(0, dot);
                string methodName = rest.Substring(dot + 1);
                GameObject go = ((Transform)Ref(root, spec.Substring(0, colon), typeof(Transform)))?.gameObject;
                Type type = FindType(typeName);
                Object target = go == null || type == null ? null : go.GetComponent(type);
                MethodInfo method = target == null ? null : target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.Name == methodName && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1)
                    .FirstOrDefault();
                if (method == null)
                {
                    Debug.LogError("Prefab " + root.name + ": no listener " + spec);
                    continue;
                }
                object[] fixedArgs = null;
                if (arg != null)
                {
                    Type pt = method.GetParameters()[0].ParameterType;
                    JsonElement e = arg.StartsWith("@") || arg.StartsWith("res:") || pt == typeof(string)
                        ? JsonSerializer.SerializeToElement(arg.Trim('"'))
                        : JsonSerializer.Deserialize<JsonElement>(arg);
                    fixedArgs = new[] { Convert(root, e, pt) };
                }
                ev.AddPersistentListener(target, method, fixedArgs);
            }
        }
    }
}
