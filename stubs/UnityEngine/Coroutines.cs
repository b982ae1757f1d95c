// Stand-in for Unity's coroutines (UnityEngine): the yield instructions and a plain scheduler that the frame loop drives.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // A started coroutine; yielding it waits until it has finished.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal int wait;
        internal double until;
        internal int frame;
        internal int stamp;
        internal bool done;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine()
        {
        }
    }

    // Waits the given seconds of scaled time (resumed with the null-yield coroutines, after Update).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Resumed after the render step, at the end of the frame.
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Resumed after the next fixed step's FixedUpdate messages.
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    internal static class CoroutineScheduler
    {
        internal const int NextFrame = 0;
        internal const int Seconds = 1;
        internal const int EndOfFrame = 2;
        internal const int FixedStep = 3;
        internal const int Nested = 4;

        private static readonly List<Coroutine> running = new List<Coroutine>();
        // Each phase run gets a new number; a coroutine resumes only in a phase begun after it yielded.
        private static int phase;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.routine = routine;
            co.methodName = methodName;
            running.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            if (co.done)
            {
                return;
            }
            object current;
            try
            {
                if (!co.routine.MoveNext())
                {
                    Finish(co);
                    return;
                }
                current = co.routine.Current;
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                Finish(co);
                return;
            }
            if (co.done)
            {
                return;
            }
            co.frame = Time.frameCount;
            co.stamp = phase;
            co.wait = NextFrame;
            IEnumerator nestedRoutine = current as IEnumerator;
            Coroutine nested = current as Coroutine;
            if (nestedRoutine != null)
            {
                nested = Start(co.owner, nestedRoutine, null);
            }
            if (current is WaitForSeconds)
            {
                co.wait = Seconds;
                co.until = Time.timeExact + ((WaitForSeconds)current).seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                co.wait = EndOfFrame;
            }
            else if (current is WaitForFixedUpdate)
            {
                co.wait = FixedStep;
            }
            else if (nested != null && !nested.done)
            {
                co.wait = Nested;
                nested.waiters.Add(co);
            }
        }

        // Ends a coroutine; the coroutines waiting for it go on at once.
        private static void Finish(Coroutine co)
        {
            if (co.done)
            {
                return;
            }
            co.done = true;
            running.Remove(co);
            foreach (Coroutine waiter in co.waiters.ToArray())
            {
                if (!waiter.done && waiter.wait == Nested)
                {
                    Step(waiter);
                }
            }
            co.waiters.Clear();
        }

        // Resumes the coroutines waiting for this point of the frame, in the order they were started.
        internal static void Run(int kind)
        {
            phase++;
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done || co.stamp >= phase)
                {
                    continue;
                }
                bool resume;
                if (kind == NextFrame)
                {
                    resume = co.frame < Time.frameCount
                        && (co.wait == NextFrame || (co.wait == Seconds && Time.timeExact >= co.until - 1e-5));
                }
                else
                {
                    resume = co.wait == kind;
                }
                if (resume)
                {
                    Step(co);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            Stop(owner, null, true);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            Stop(owner, methodName, false);
        }

        private static void Stop(MonoBehaviour owner, string methodName, bool all)
        {
            List<Coroutine> stopped = new List<Coroutine>();
            foreach (Coroutine co in running)
            {
                if ((object)co.owner == (object)owner && (all || (methodName != null && co.methodName == methodName)))
                {
                    co.done = true;
                    stopped.Add(co);
                }
            }
            foreach (Coroutine co in stopped)
            {
                running.Remove(co);
            }
            foreach (Coroutine co in stopped)
            {
                foreach (Coroutine waiter in co.waiters.ToArray())
                {
                    if (!waiter.done && waiter.wait == Nested)
                    {
                        Step(waiter);
                    }
                }
                co.waiters.Clear();
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine co in running)
            {
                co.done = true;
            }
            running.Clear();
            phase = 0;
        }
    }
}
