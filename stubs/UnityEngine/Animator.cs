// Stand-in for the Unity engine's Animator (a renderer part; no clip is sampled). It keeps its
// parameters, and each state plays at once: a state listed in the view with a condition on a
// parameter starts when a change meets it, one without a parameter is the entry state and starts
// when the animator first runs; on the next frame its clip events are sent to the object
// (SendMessage) and its StateMachineBehaviours get OnStateExit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    [Serializable]
    public class AnimationEvent
    {
        public string function;
        public string stringParameter;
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

        void Set(string name, object v)
        {
            if (parameters.TryGetValue(name, out var old) && Equals(old, v)) return;
            parameters[name] = v;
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
        public void SetFloat(string name, float value) { Set(name, value); }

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
                foreach (var e in s.events)
                {
                    if (destroyed) return;
                    gameObject.SendMessage(e.function, e.stringParameter);
                }
                foreach (var b in s.behaviours)
                {
                    if (destroyed) return;
                    b.OnStateExit(this, new AnimatorStateInfo(), 0);
                }
            }
        }
    }
}
