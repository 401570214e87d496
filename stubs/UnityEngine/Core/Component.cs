// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the messages Unity sends and coroutine ownership.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        /// <summary>
        /// This still returns the object after the component is destroyed, where Unity throws a
        /// MissingReferenceException.
        /// </summary>
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        // The object became active in the hierarchy (or the component was added to an active object).
        internal virtual void Activated()
        {
        }

        internal virtual void Deactivated()
        {
        }

        internal virtual void Destroyed()
        {
            m_Destroyed = true;
        }

        internal override void DestroyNow()
        {
            if (m_GameObject.activeInHierarchy)
            {
                Deactivated();
            }
            Destroyed();
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.m_Awoken && gameObject.activeInHierarchy)
                {
                    mb.Send(value ? MonoBehaviour.kOnEnable : MonoBehaviour.kOnDisable);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal const int kAwake = 0, kOnEnable = 1, kOnDisable = 2, kStart = 3, kUpdate = 4, kLateUpdate = 5, kOnDestroy = 6, kOnApplicationQuit = 7;
        /// <summary>
        /// Only these eight messages are ever looked up. Methods such as FixedUpdate, OnGUI or
        /// OnApplicationPause, which Unity calls, are never sent here.
        /// </summary>
        static readonly string[] s_Names = { "Awake", "OnEnable", "OnDisable", "Start", "Update", "LateUpdate", "OnDestroy", "OnApplicationQuit" };
        static readonly Dictionary<Type, MethodInfo[]> s_Messages = new Dictionary<Type, MethodInfo[]>();

        MethodInfo[] m_Msg;
        internal bool m_Awoken;
        internal bool m_Started;

        // The message methods a class declares (at any access level, up to MonoBehaviour); Reset is an
        // editor message and is never sent.
        internal MethodInfo[] Msg
        {
            get
            {
                if (m_Msg == null && !s_Messages.TryGetValue(GetType(), out m_Msg))
                {
                    m_Msg = new MethodInfo[s_Names.Length];
                    for (int i = 0; i < s_Names.Length; i++)
                    {
                        for (Type t = GetType(); t != typeof(MonoBehaviour) && m_Msg[i] == null; t = t.BaseType)
                        {
                            m_Msg[i] = t.GetMethod(s_Names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        }
                    }
                    s_Messages[GetType()] = m_Msg;
                }
                return m_Msg;
            }
        }

        // An exception in a message is logged and the frame goes on, as in Unity.
        internal object Send(int message)
        {
            MethodInfo m = Msg[message];
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal override void Activated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Send(kAwake);
            }
            if (m_Enabled && !m_Destroyed && gameObject.activeInHierarchy)
            {
                Send(kOnEnable);
            }
        }

        internal override void Deactivated()
        {
            if (m_Enabled && m_Awoken)
            {
                Send(kOnDisable);
            }
            StopAllCoroutines();
        }

        internal override void Destroyed()
        {
            if (m_Awoken)
            {
                Send(kOnDestroy);
            }
            StopAllCoroutines();
            m_Destroyed = true;
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);

        public void StopCoroutine(IEnumerator routine) => Coroutine.Stop(this, routine);

        public void StopAllCoroutines() => Coroutine.Stop(this, null);
    }
}
