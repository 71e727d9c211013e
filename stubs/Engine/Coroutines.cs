// Engine stand-in: coroutines and their yield instructions, and the Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_ResumeAt;
        internal bool m_Done;
        internal int m_WaitFrame;
        internal Coroutine() { }
    }

    internal enum Phase { Update, FixedUpdate, EndOfFrame }

    internal static class Coroutines
    {
        static List<Coroutine> s_All = new List<Coroutine>();

        public static void Reset() { s_All = new List<Coroutine>(); }

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner ? owner.name : "null") + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Step(co);
            return co;
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_All) if (ReferenceEquals(co.m_Owner, owner)) co.m_Done = true;
        }

        /// <summary>Runs the coroutine until its next yield and records what it waits for.</summary>
        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (Object.IsNull(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy) { co.m_Done = true; return; }
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.m_Done = true; return; }
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                if (y is WaitForSeconds w) co.m_ResumeAt = Time.time + w.m_Seconds;
                co.m_WaitFrame = Time.frameCount;
                return;
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            object w = co.m_Wait;
            switch (w)
            {
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
            }
            if (phase != Phase.Update || co.m_WaitFrame == Time.frameCount) return false;
            switch (w)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= co.m_ResumeAt;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.m_Done;
                default: return true;
            }
        }

        public static void Run(Phase phase)
        {
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done) continue;
                if (Object.IsNull(co.m_Owner)) { co.m_Done = true; continue; }
                if (Ready(co, phase)) Step(co);
            }
            s_All.RemoveAll(c => c.m_Done);
        }
    }

    internal static class Timers
    {
        class Timer { public MonoBehaviour Owner; public string Method; public float At; public float Repeat; public bool Cancelled; }
        static List<Timer> s_All = new List<Timer>();

        public static void Reset() { s_All = new List<Timer>(); }
        public static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_All.Add(new Timer { Owner = owner, Method = method, At = Time.time + time, Repeat = repeat });
        }
        public static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (Timer t in s_All) if (ReferenceEquals(t.Owner, owner) && (method == null || t.Method == method)) t.Cancelled = true;
            s_All.RemoveAll(t => t.Cancelled);
        }
        public static void Run()
        {
            foreach (Timer t in s_All.OrderBy(t => t.At).ToArray())
            {
                if (t.Cancelled || t.At > Time.time) continue;
                if (Object.IsNull(t.Owner)) { t.Cancelled = true; continue; }
                if (!t.Owner.isActiveAndEnabled && !t.Owner.gameObject.activeInHierarchy) continue;
                if (t.Repeat > 0) t.At += t.Repeat; else t.Cancelled = true;
                // A missing method is skipped silently here. Unity logs that the method couldn't
                // be called.
                Messages.Call(t.Owner, t.Method);
            }
            s_All.RemoveAll(t => t.Cancelled);
        }
    }
}
