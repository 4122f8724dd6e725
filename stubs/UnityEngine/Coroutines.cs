// Stand-in for Unity's coroutine scheduler and yield instructions: a coroutine runs synchronously to its first yield, then resumes on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Loads here finish at once, so a yielded operation is done.
    public class AsyncOperation : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal int yieldFrame;
        internal bool done;
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            _running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c != null && c.owner == owner) Finish(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in _running.Where(c => c.owner == owner).ToList()) Finish(c);
        }

        internal static void Clear() => _running.Clear();

        private static void Finish(Coroutine c)
        {
            c.done = true;
            _running.Remove(c);
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in _running.ToList())
            {
                bool atEnd = c.waitingOn is WaitForEndOfFrame;
                if (c.done || atEnd != endOfFrame || (!atEnd && Time.frameCount <= c.yieldFrame) || !Ready(c)) continue;
                Advance(c);
            }
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= c.resumeAt;
                case Coroutine other:
                    return other.done;
                default:
                    return true;
            }
        }

        private static void Advance(Coroutine c)
        {
            c.waitingOn = null;
            c.yieldFrame = Time.frameCount;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Finish(c);
                    Debug.LogException(e);
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Finish(c);
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case WaitForSeconds wait:
                        c.resumeAt = Time.time + wait.seconds;
                        c.waitingOn = wait;
                        return;
                    case Coroutine other:
                        if (other.done) continue;
                        c.waitingOn = other;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    default:
                        c.waitingOn = current;
                        return;
                }
            }
        }
    }
}
