// Stand-in for the Unity engine's UnityEvent: listeners bound in a view (persistent calls: a target
// object, a method name and an optional fixed argument) run first, then those added by code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal string m_Argument;
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal bool m_HasArgument;

        internal void Invoke(object[] args)
        {
            if (m_Target == null) return;
            var methods = m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == m_MethodName).ToList();
            var method = m_HasArgument
                ? methods.FirstOrDefault(m => m.GetParameters().Length == 1)
                : methods.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (method == null) throw new MissingMethodException(m_Target.GetType().Name, m_MethodName);
            var pars = method.GetParameters();
            object[] values;
            if (m_HasArgument) values = new[] { m_ObjectArgument != null ? m_ObjectArgument : ConvertArg(m_Argument, pars[0].ParameterType) };
            else values = pars.Length == 0 ? null : args;
            try
            {
                method.Invoke(m_Target, values);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        static object ConvertArg(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        readonly List<Delegate> listeners = new List<Delegate>();

        internal void AddPersistentListener(Object target, string method, object argument)
        {
            var call = new PersistentCall { m_Target = target, m_MethodName = method, m_HasArgument = argument != null };
            if (argument is Object o) call.m_ObjectArgument = o;
            else call.m_Argument = (string)argument;
            m_PersistentCalls.Add(call);
        }

        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
        public Object GetPersistentTarget(int index) { return m_PersistentCalls[index].m_Target; }
        public string GetPersistentMethodName(int index) { return m_PersistentCalls[index].m_MethodName; }

        protected void AddDelegate(Delegate d) { listeners.Add(d); }
        protected void RemoveDelegate(Delegate d) { listeners.Remove(d); }
        public void RemoveAllListeners() { listeners.Clear(); }

        protected void InvokeAll(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToList()) call.Invoke(args);
            foreach (var d in listeners.ToList()) d.DynamicInvoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }
        public void Invoke() { InvokeAll(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }
        public void Invoke(T0 arg0) { InvokeAll(arg0); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveDelegate(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokeAll(arg0, arg1); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveDelegate(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokeAll(arg0, arg1, arg2); }
    }
}
