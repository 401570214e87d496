// Stand-in for UnityEngine.Events: runtime listeners plus the persistent (inspector) listeners of prefabs.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private class PersistentCall
        {
            public Object target;
            public MethodInfo method;
            public object[] args;
        }

        private List<PersistentCall> mPersistent = new List<PersistentCall>();
        protected List<Delegate> mCalls = new List<Delegate>();

        // Unity removes the runtime listeners only; the inspector ones stay.
        public void RemoveAllListeners()
        {
            mCalls.Clear();
        }

        internal void AddPersistentListener(Object target, MethodInfo method, object[] fixedArgs)
        {
            mPersistent.Add(new PersistentCall { target = target, method = method, args = fixedArgs });
        }

        internal virtual UnityEventBase CloneForInstantiate(Func<Object, Object> remap)
        {
            UnityEventBase lCopy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (PersistentCall lCall in mPersistent)
            {
                lCopy.mPersistent.Add(new PersistentCall { target = remap(lCall.target), method = lCall.method, args = lCall.args });
            }
            return lCopy;
        }

        // Persistent calls run first, then the runtime ones, each over a copy of its list.
        protected void InvokePersistent(object[] eventArgs)
        {
            foreach (PersistentCall lCall in mPersistent.ToArray())
            {
                // A destroyed or missing target is skipped, as Unity does.
                if (lCall.target == null)
                {
                    continue;
                }
                object[] lArgs = lCall.args ?? (lCall.method.GetParameters().Length == 0 ? Array.Empty<object>() : eventArgs);
                try
                {
                    lCall.method.Invoke(lCall.method.IsStatic ? null : lCall.target, lArgs);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            mCalls.Add(call);
        }

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (Delegate lCall in mCalls.ToArray())
            {
                ((UnityAction)lCall)();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            mCalls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (Delegate lCall in mCalls.ToArray())
            {
                ((UnityAction<T0>)lCall)(arg0);
            }
        }
    }
}
