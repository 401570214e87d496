// Stand-in for UnityEngine.GameObject: components, active state and the scene's object list.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Sphere and Cube exist here, while Unity's enum also has Capsule, Cylinder, Plane and
    /// Quad.
    /// </summary>
    public enum PrimitiveType
    {
        Sphere = 0,
        Cube = 3
    }

    public sealed class GameObject : Object
    {
        // Every scene object, in creation order; prefab assets are not in it.
        internal static readonly List<GameObject> s_Scene = new List<GameObject>();
        static bool s_NotLive;

        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal bool m_Live;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            if (!s_NotLive)
            {
                GoLive();
            }
        }

        // Builds a prefab asset or a clone: its objects get no lifecycle until GoLive.
        internal static GameObject BuildNotLive(Func<GameObject> build)
        {
            bool was = s_NotLive;
            s_NotLive = true;
            try
            {
                return build();
            }
            finally
            {
                s_NotLive = was;
            }
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any value is kept here, while Unity accepts only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Live && ActiveChain;

        // Active flags up the hierarchy, for scene objects and prefab assets alike.
        internal bool ActiveChain => m_Active && (transform.m_Parent == null || transform.m_Parent.gameObject.ActiveChain);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type.ToString());
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            // Both shapes get a BoxCollider here, where Unity gives a sphere a SphereCollider.
            go.AddComponent<BoxCollider>();
            return go;
        }

        // Active scene objects only.
        public static GameObject Find(string name)
        {
            // The argument is compared as one whole name, so a path such as "Parent/Child", which
            // Unity's Find follows through the hierarchy, finds nothing here.
            foreach (GameObject go in s_Scene)
            {
                if (!go.m_Destroyed && go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public void SetActive(bool value)
        {
            if (m_Active != value)
            {
                ChangeActive(() => m_Active = value);
            }
        }

        // Applies a change, then sends OnEnable/OnDisable (and a first Awake) to the objects of this
        // subtree whose activeInHierarchy changed.
        internal void ChangeActive(Action change)
        {
            List<GameObject> all = Subtree();
            bool[] was = all.ConvertAll(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < all.Count; i++)
            {
                bool now = all[i].activeInHierarchy;
                if (now == was[i])
                {
                    continue;
                }
                foreach (Component c in all[i].m_Components.ToArray())
                {
                    if (all[i].activeInHierarchy != now)
                    {
                        break;
                    }
                    if (c.m_Destroyed)
                    {
                        continue;
                    }
                    if (now)
                    {
                        c.Activated();
                    }
                    else
                    {
                        c.Deactivated();
                    }
                }
            }
        }

        // This object and every object below it, depth first.
        internal List<GameObject> Subtree()
        {
            List<GameObject> list = new List<GameObject> { this };
            foreach (Transform t in transform.m_Children)
            {
                list.AddRange(t.gameObject.Subtree());
            }
            return list;
        }

        // Puts a built tree (clone or new object) into the scene and runs Awake/OnEnable where active.
        internal void GoLive()
        {
            List<GameObject> all = Subtree();
            foreach (GameObject g in all)
            {
                g.m_Live = true;
                s_Scene.Add(g);
                foreach (Component c in g.m_Components)
                {
                    if (c is MonoBehaviour mb)
                    {
                        Player.s_Behaviours.Add(mb);
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!g.m_Destroyed && g.activeInHierarchy && !c.m_Destroyed)
                    {
                        c.Activated();
                    }
                }
            }
        }

        internal Component Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        // A RectTransform takes the Transform's place: same parent and sibling index, same children.
        internal RectTransform SwapToRect()
        {
            Transform old = transform;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = this;
            m_Components[0] = rt;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            rt.localPosition = old.m_LocalPosition;
            old.m_Destroyed = true;
            return rt;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Honours [RequireComponent]; on an active scene object Awake and OnEnable run at once.
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(r.m_Type0) == null)
                {
                    AddComponent(r.m_Type0);
                }
            }
            if (componentType == typeof(RectTransform))
            {
                return transform as RectTransform ?? SwapToRect();
            }
            Component c = Attach((Component)Activator.CreateInstance(componentType, true));
            if (m_Live)
            {
                if (c is MonoBehaviour mb)
                {
                    Player.s_Behaviours.Add(mb);
                }
                if (activeInHierarchy)
                {
                    c.Activated();
                }
            }
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        internal Component GetComponent(Type type) => m_Components.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Gather(list, false, false);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            if (includeInactive || ActiveChain)
            {
                Gather(list, true, true, includeInactive);
            }
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            if (ActiveChain)
            {
                Gather(list, false, true);
            }
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = ActiveChain ? transform : null; t != null; t = t.m_Parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default;
        }

        // Depth first; inactive children are skipped unless includeInactive.
        void Gather<T>(List<T> list, bool first, bool children, bool includeInactive = false)
        {
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    list.Add(t);
                    if (first)
                    {
                        return;
                    }
                }
            }
            if (!children)
            {
                return;
            }
            foreach (Transform child in transform.m_Children)
            {
                if (includeInactive || child.gameObject.m_Active)
                {
                    child.gameObject.Gather(list, first, true, includeInactive);
                    if (first && list.Count > 0)
                    {
                        return;
                    }
                }
            }
        }

        internal override void DestroyNow()
        {
            List<GameObject> all = Subtree();
            foreach (GameObject g in all)
            {
                bool active = g.activeInHierarchy;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (active)
                    {
                        c.Deactivated();
                    }
                    c.Destroyed();
                }
            }
            transform.SetParentRaw(null);
            foreach (GameObject g in all)
            {
                g.m_Destroyed = true;
            }
        }
    }
}
