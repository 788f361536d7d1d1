// Stand-in for the Unity engine's UnityEvent: the listeners bound in a view (persistent calls: a
// target object, a method name and an optional fixed argument) run in order when it is invoked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        /// <summary>
        /// Every non-Object fixed argument is stored here as a string and converted to the target
        /// parameter's type only when the call runs, in ConvertArg. Unity instead keeps int, float,
        /// bool, string and Object arguments in separate typed fields.
        /// </summary>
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

        internal void AddPersistentListener(Object target, string method, object argument)
        {
            var call = new PersistentCall { m_Target = target, m_MethodName = method, m_HasArgument = argument != null };
            if (argument is Object o) call.m_ObjectArgument = o;
            else call.m_Argument = (string)argument;
            m_PersistentCalls.Add(call);
        }

        protected void InvokeAll(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToList()) call.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke() { InvokeAll(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) { InvokeAll(arg0); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1) { InvokeAll(arg0, arg1); }
    }
}
