// Stand-in for Unity's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds, AsyncOperation...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    // Real time and game time are the same fixed clock here.
    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time)
        {
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // The scheduler polls isDone once per frame.
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;
        public virtual float progress => 1f;
    }

    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        MonoBehaviour m_Owner;
        IEnumerator m_Routine;
        object m_Wait;
        float m_Until;
        int m_Frame;
        bool m_Done;
        Coroutine m_Waiter;

        Coroutine()
        {
        }

        // Runs at once up to the first yield; fails on an inactive object, as in Unity.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine };
            s_Running.Add(co);
            co.Step();
            return co;
        }

        // routine null: every coroutine of the owner. A coroutine waiting on a stopped one waits for ever.
        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Running)
            {
                if (co.m_Owner == (object)owner && (routine == null || co.m_Routine == routine))
                {
                    co.m_Done = true;
                }
            }
        }

        void Step()
        {
            m_Frame = Player.s_Frame;
            while (true)
            {
                bool more;
                try
                {
                    more = m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (m_Done)
                {
                    return;
                }
                if (!more)
                {
                    m_Done = true;
                    if (m_Waiter != null && !m_Waiter.m_Done)
                    {
                        m_Waiter.Step();
                    }
                    return;
                }
                m_Wait = m_Routine.Current;
                if (m_Wait is Coroutine child)
                {
                    if (child.m_Done)
                    {
                        continue;
                    }
                    child.m_Waiter = this;
                }
                else if (m_Wait is WaitForSeconds w)
                {
                    m_Until = Time.time + w.m_Seconds;
                }
                return;
            }
        }

        // One pass of the frame: endOfFrame false resumes yields of null, WaitForSeconds and async
        // operations from earlier frames; true resumes WaitForEndOfFrame.
        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                object w = co.m_Wait;
                if (co.m_Done || w is Coroutine || endOfFrame != w is WaitForEndOfFrame)
                {
                    continue;
                }
                if (!endOfFrame && (co.m_Frame == Player.s_Frame || (w is WaitForSeconds && Time.time < co.m_Until - 1e-4f) || (w is AsyncOperation op && !op.isDone)))
                {
                    continue;
                }
                co.Step();
            }
            s_Running.RemoveAll(c => c.m_Done);
        }
    }
}
