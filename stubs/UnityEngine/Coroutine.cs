// Stand-in for Unity's coroutines and yield instructions (Unity can't be had here): yield null,
// WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, a Coroutine, a nested IEnumerator and an
// AsyncOperation, resumed by the player loop (Engine) in the phase Unity resumes them in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each Coroutine keeps a stack of enumerators, so a yielded IEnumerator runs inside its
    /// caller, and Step advances the top one until a wait or the end. ReadyIn tells the player loop
    /// when to call Step again.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        internal readonly MonoBehaviour owner;
        internal bool finished;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Phase phase;
        float resumeAt;
        int steppedFrame = -1;
        object waitingOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool ReadyIn(Phase now)
        {
            if (now != phase) return false;
            // A routine started or resumed this frame is not resumed again in the same frame's
            // Update, as in Unity.
            if (phase == Phase.Update && steppedFrame == Time.frameCount) return false;
            if (waitingOn is Coroutine c) return c.finished;
            if (waitingOn is AsyncOperation op) return op.isDone;
            if (phase == Phase.Update && Time.time < resumeAt) return false;
            return true;
        }

        internal void Step()
        {
            steppedFrame = Time.frameCount;
            waitingOn = null;
            resumeAt = 0f;
            phase = Phase.Update;
            while (!finished)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) Stop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                if (current is Coroutine other)
                {
                    if (other.finished) continue;
                    waitingOn = other;
                    return;
                }
                if (current is AsyncOperation op)
                {
                    if (op.isDone) continue;
                    waitingOn = op;
                    return;
                }
                if (current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
                else if (current is WaitForEndOfFrame) phase = Phase.EndOfFrame;
                else if (current is WaitForFixedUpdate) phase = Phase.FixedUpdate;
                return;
            }
        }

        internal void Stop()
        {
            finished = true;
            owner.coroutines.Remove(this);
        }
    }
}
