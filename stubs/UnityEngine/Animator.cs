// Stand-in for the Unity engine's Animator (a renderer part; no clip is sampled). It keeps its
// parameters, and each state plays at once: a state listed in the view with a condition on a
// parameter starts when a change meets it, one without a parameter is the entry state and starts
// when the animator first runs; on the next frame its clip events are sent to the object
// (SendMessage) and its StateMachineBehaviours get OnStateEnter and OnStateExit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash, shortNameHash;
        public float normalizedTime, length;
        public bool IsName(string name) { return Animator.StringToHash(name) == shortNameHash; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    [Serializable]
    public class AnimationEvent
    {
        public string function;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    [Serializable]
    public class AnimatorState
    {
        public string name = "";
        /// <summary>The parameter whose change starts this state; empty: the entry state.</summary>
        public string param = "";
        /// <summary>The value it must take ("true", "false", a number; empty: any value).</summary>
        public string value = "";
        public List<AnimationEvent> events = new List<AnimationEvent>();
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly List<AnimatorState> pending = new List<AnimatorState>();
        bool entered;
        public List<AnimatorState> states = new List<AnimatorState>();
        public float speed = 1;
        public bool applyRootMotion;

        public static int StringToHash(string name) { return name.GetHashCode(); }

        void Set(string name, object v, bool trigger = false)
        {
            var changed = trigger || !parameters.TryGetValue(name, out var old) || !Equals(old, v);
            parameters[name] = v;
            if (!changed) return;
            foreach (var s in states)
            {
                if (s.param != name) continue;
                if (s.value.Length > 0 && !string.Equals(s.value, Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)) continue;
                if (!pending.Contains(s)) pending.Add(s);
            }
        }

        public void SetBool(string name, bool value) { Set(name, value); }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out var v) && (bool)v; }
        public void SetInteger(string name, int value) { Set(name, value); }
        public int GetInteger(string name) { return parameters.TryGetValue(name, out var v) ? (int)v : 0; }
        public void SetFloat(string name, float value) { Set(name, value); }
        public float GetFloat(string name) { return parameters.TryGetValue(name, out var v) ? (float)v : 0; }
        public void SetTrigger(string name) { Set(name, true, true); }
        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(int id, bool value) { SetBool(id.ToString(), value); }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0)
        {
            var s = states.FirstOrDefault(x => x.name == stateName);
            if (s != null && !pending.Contains(s)) pending.Add(s);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = 1, length = 0 };
        }

        /// <summary>Plays the states started since the last frame.</summary>
        internal void Tick()
        {
            if (!isActiveAndEnabled) return;
            if (!entered)
            {
                entered = true;
                pending.InsertRange(0, states.Where(s => s.param.Length == 0));
            }
            if (pending.Count == 0) return;
            var playing = pending.ToList();
            pending.Clear();
            foreach (var s in playing)
            {
                var info = new AnimatorStateInfo { shortNameHash = StringToHash(s.name), fullPathHash = StringToHash(s.name), normalizedTime = 1 };
                foreach (var b in s.behaviours) b.OnStateEnter(this, info, 0);
                foreach (var e in s.events)
                {
                    if (destroyed) return;
                    object arg = e.objectReferenceParameter != null ? e.objectReferenceParameter
                        : e.stringParameter != null ? e.stringParameter : (object)e.floatParameter;
                    gameObject.SendMessage(e.function, arg, SendMessageOptions.DontRequireReceiver);
                }
                foreach (var b in s.behaviours)
                {
                    if (destroyed) return;
                    b.OnStateExit(this, info, 0);
                }
            }
        }
    }
}
