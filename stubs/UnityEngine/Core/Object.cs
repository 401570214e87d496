// Stand-in for UnityEngine.Object: identity where a destroyed object compares equal to null, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.name : m_Name; }
            set
            {
                if (this is Component c)
                {
                    c.gameObject.name = value;
                }
                else
                {
                    m_Name = value;
                }
            }
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Takes effect at the end of the frame (Player.RunFrame).
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
            {
                Player.s_PendingDestroy.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored, so a loaded prefab asset is destroyed like a scene
        /// object; Unity refuses to destroy an asset unless the flag is true and logs an error.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        // Components on active scene objects: never prefab assets, never destroyed ones.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are gathered, so asking for GameObject gives an empty array here,
            // while Unity returns the active GameObjects.
            List<T> list = new List<T>();
            foreach (GameObject go in GameObject.s_Scene)
            {
                if (!go.m_Destroyed && go.activeInHierarchy)
                {
                    foreach (Component c in go.m_Components)
                    {
                        if (c is T t)
                        {
                            list.Add(t);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, true, position, rotation);

        // Deep copy of the object's tree into the scene; Awake/OnEnable run once the whole tree is built.
        static T Clone<T>(T original, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject src = original is Component oc ? oc.gameObject : original as GameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = GameObject.BuildNotLive(() => CopyTree(src, map));
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c)
                {
                    CopyFields(c, (Component)pair.Value, map);
                }
            }
            root.name = src.name + "(Clone)";
            if (place)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            root.GoLive();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name);
            go.m_Active = src.m_Active;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                map[c] = c is RectTransform ? go.SwapToRect() : c is Transform ? go.transform : go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (Transform child in src.transform.m_Children)
            {
                CopyTree(child.gameObject, map).transform.SetParentRaw(go.transform);
            }
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Transform st)
            {
                ((Transform)dst).CopyLocal(st);
                return;
            }
            if (src is Behaviour sb)
            {
                ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            }
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                // Every instance field of the component's own classes is visited, private ones
                // without SerializeField included, so value-type fields take the source's values;
                // Unity's Instantiate copies only serialized fields and leaves the rest at their
                // initial values.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.GetValue(dst), map));
                }
            }
        }

        // Objects of the copied tree map onto their copies, arrays and lists are copied, events keep their
        // inspector listeners; other references keep the copy's own initial value when it has one (a fresh
        // Dictionary, as Unity does for fields it does not serialize), else are shared.
        static object CopyValue(object v, object fresh, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null:
                case string:
                    return v;
                case Object o:
                    return map.TryGetValue(o, out Object m) ? m : o;
                case UnityEventBase e:
                    return e.CloneForInstantiate(x => !IsNull(x) && map.TryGetValue(x, out Object mx) ? mx : x);
                case Delegate:
                    return fresh;
                case Array a:
                    Array arr = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                    {
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr.SetValue(CopyValue(a.GetValue(i), null, map), i);
                        }
                    }
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object x in l)
                    {
                        nl.Add(CopyValue(x, null, map));
                    }
                    return nl;
            }
            return v.GetType().IsValueType || fresh == null ? v : fresh;
        }
    }
}
