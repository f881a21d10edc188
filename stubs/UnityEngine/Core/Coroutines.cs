// Stand-in for Unity's UnityEngine API (not Unity's code): coroutines, yield instructions and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Waits the given time in scaled game time (Time.time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>Resumes after LateUpdate of the current frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Base of yield objects polled each frame until keepWaiting is false.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_Predicate(); }
        }
    }

    /// <summary>An operation that is already complete (nothing here loads asynchronously).</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, where isDone stays false until the load or
        /// request has finished. A coroutine that yields one of these therefore goes on in the same
        /// step.
        /// </summary>
        public bool isDone
        {
            get { return true; }
        }

        /// <summary>
        /// Fixed at 1 in this stub, unlike Unity, where progress rises from 0 while the operation
        /// runs.
        /// </summary>
        public float progress
        {
            get { return 1f; }
        }

        /// <summary>
        /// Stored but ignored in this stub. In Unity, setting it to false holds a scene load at 0.9
        /// progress until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }
    }

    /// <summary>A running coroutine, as returned by MonoBehaviour.StartCoroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Inner,
            Custom
        }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Finished;
        internal bool m_Stopped;
        internal Wait m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntilTime;
        internal Coroutine m_Inner;
        /// <summary>The inner coroutine was started by yielding an IEnumerator: stopping this one stops it too.</summary>
        internal bool m_InnerOwned;
        internal object m_Custom;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }

        internal bool IsDone
        {
            get { return m_Finished || m_Stopped; }
        }
    }

    /// <summary>Scheduler behind StartCoroutine; HostLoop.Step resumes waiting coroutines.</summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            s_Running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (ReferenceEquals(c.m_Owner, owner) && ReferenceEquals(c.m_Routine, routine))
                {
                    Stop(c);
                }
            }
        }

        internal static void Stop(Coroutine c)
        {
            if (c == null || c.IsDone)
            {
                return;
            }
            c.m_Stopped = true;
            s_Running.Remove(c);
            if (c.m_Inner != null && c.m_InnerOwned)
            {
                Stop(c.m_Inner);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (ReferenceEquals(c.m_Owner, owner))
                {
                    Stop(c);
                }
            }
        }

        internal static void Clear()
        {
            s_Running.Clear();
        }

        /// <summary>The "yield null", WaitForSeconds, nested and custom waits, after Update.</summary>
        internal static void ResumeAfterUpdate()
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.IsDone)
                {
                    continue;
                }
                bool ready = false;
                switch (c.m_Wait)
                {
                    case Coroutine.Wait.NextFrame:
                        ready = Time.frameCount > c.m_WaitFrame;
                        break;
                    case Coroutine.Wait.Seconds:
                        ready = Time.frameCount > c.m_WaitFrame && Time.time >= c.m_WaitUntilTime;
                        break;
                    case Coroutine.Wait.Custom:
                        ready = !KeepWaiting(c.m_Custom);
                        break;
                    case Coroutine.Wait.Inner:
                        ready = c.m_Inner.IsDone && c.m_Inner.m_Finished;
                        break;
                }
                if (ready)
                {
                    Advance(c);
                }
            }
        }

        internal static void ResumeEndOfFrame()
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (!c.IsDone && c.m_Wait == Coroutine.Wait.EndOfFrame)
                {
                    Advance(c);
                }
            }
        }

        private static bool KeepWaiting(object custom)
        {
            if (custom is CustomYieldInstruction cyi)
            {
                return cyi.keepWaiting;
            }
            if (custom is WWW www)
            {
                return !www.isDone;
            }
            return false;
        }

        /// <summary>Runs the routine until its next wait (or its end).</summary>
        private static void Advance(Coroutine c)
        {
            while (true)
            {
                if (c.IsDone)
                {
                    return;
                }
                // The coroutine is stopped with no message when its owner is destroyed or
                // inactive, even on its first step from Start. Unity instead logs an error and
                // refuses to start a coroutine on an inactive object.
                if (!Object.IsAlive(c.m_Owner) || !c.m_Owner.gameObject.activeInHierarchy)
                {
                    Stop(c);
                    return;
                }
                c.m_Wait = Coroutine.Wait.None;
                c.m_Inner = null;
                bool moved;
                try
                {
                    moved = c.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    if (HostLoop.RethrowExceptions)
                    {
                        throw;
                    }
                    return;
                }
                if (!moved)
                {
                    Finish(c);
                    return;
                }
                object y = c.m_Routine.Current;
                c.m_WaitFrame = Time.frameCount;
                switch (y)
                {
                    case null:
                        c.m_Wait = Coroutine.Wait.NextFrame;
                        return;
                    case WaitForSeconds wfs:
                        c.m_Wait = Coroutine.Wait.Seconds;
                        c.m_WaitUntilTime = Time.time + wfs.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        // Resumes in the next end-of-frame pass (this frame's, unless it already ran).
                        c.m_Wait = Coroutine.Wait.EndOfFrame;
                        return;
                    case Coroutine inner:
                        if (inner.IsDone)
                        {
                            if (inner.m_Stopped)
                            {
                                WaitOn(c, inner, false);
                                return;
                            }
                            continue;
                        }
                        WaitOn(c, inner, false);
                        return;
                    case CustomYieldInstruction cyi:
                        if (!cyi.keepWaiting)
                        {
                            continue;
                        }
                        c.m_Wait = Coroutine.Wait.Custom;
                        c.m_Custom = cyi;
                        return;
                    case WWW www:
                        if (www.isDone)
                        {
                            continue;
                        }
                        c.m_Wait = Coroutine.Wait.Custom;
                        c.m_Custom = www;
                        return;
                    case AsyncOperation _:
                        continue;
                    case IEnumerator nested:
                        Coroutine started = Start(c.m_Owner, nested);
                        if (started.IsDone)
                        {
                            continue;
                        }
                        WaitOn(c, started, true);
                        return;
                    default:
                        c.m_Wait = Coroutine.Wait.NextFrame;
                        return;
                }
            }
        }

        private static void WaitOn(Coroutine c, Coroutine inner, bool owned)
        {
            c.m_Wait = Coroutine.Wait.Inner;
            c.m_Inner = inner;
            c.m_InnerOwned = owned;
            inner.m_Waiters.Add(c);
        }

        /// <summary>Ends the coroutine and resumes at once the coroutines waiting on it.</summary>
        private static void Finish(Coroutine c)
        {
            c.m_Finished = true;
            s_Running.Remove(c);
            foreach (Coroutine waiter in c.m_Waiters.ToArray())
            {
                if (!waiter.IsDone && waiter.m_Wait == Coroutine.Wait.Inner && ReferenceEquals(waiter.m_Inner, c))
                {
                    Advance(waiter);
                }
            }
            c.m_Waiters.Clear();
        }
    }
}
