// Stand-in for the Unity engine's coroutines: StartCoroutine runs a routine to its first yield at
// once, then each frame resumes it after Update (yield null, WaitForSeconds, WaitUntil,
// an AsyncOperation or another Coroutine) or at the end of the frame (WaitForEndOfFrame). A yielded
// IEnumerator runs nested. Coroutines stop with their owner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object waitFor;
        internal bool done;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            this.routine = routine;
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until = -1;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    internal sealed class CoroutineRunner
    {
        internal enum Phase { Update, EndOfFrame }

        readonly List<Coroutine> running = new List<Coroutine>();
        internal Coroutine Start(IEnumerator routine, MonoBehaviour owner)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine(routine, owner);
            running.Add(co);
            Advance(co);
            return co;
        }

        internal void Stop(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            running.Remove(co);
        }

        internal void Stop(IEnumerator routine)
        {
            foreach (var co in running.Where(c => c.routine == routine).ToList()) Stop(co);
        }

        internal void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running.Where(c => ReferenceEquals(c.owner, owner)).ToList()) Stop(co);
        }

        internal void StopAll(GameObject go)
        {
            foreach (var co in running.Where(c => c.owner != null && ReferenceEquals(c.owner.gameObject, go)).ToList()) Stop(co);
        }

        internal void Clear() { running.Clear(); }

        internal void Step(Phase phase)
        {
            foreach (var co in running.ToList())
            {
                if (co.done) continue;
                if (co.owner != null && (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy))
                {
                    Stop(co);
                    continue;
                }
                if (Ready(co, phase)) Advance(co);
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            var w = co.waitFor;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (phase != Phase.Update) return false;
            switch (w)
            {
                case null: return true;
                case WaitForSeconds s: return Time.time >= s.until;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        void Advance(Coroutine co)
        {
            co.waitFor = null;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(co);
                    co.stack.Clear();
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                if (top is CustomYieldInstruction) return;
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                // The resume time is stored on the WaitForSeconds object itself. Coroutines
                // yielding one shared instance therefore all wait for the time set by whichever
                // yielded it last. In Unity, a cached WaitForSeconds can be reused and each
                // coroutine waits its own seconds.
                if (y is WaitForSeconds ws) ws.until = Time.time + ws.seconds;
                co.waitFor = y;
                return;
            }
            co.done = true;
            running.Remove(co);
        }
    }
}
