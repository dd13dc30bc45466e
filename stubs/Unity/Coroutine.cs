/*
 * Stand-in for the Unity engine's coroutines and yield instructions (Coroutine, WaitForSeconds,
 * CustomYieldInstruction), run by Engine.RunFrame as the player loop would.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds) { Seconds = seconds; }

        internal float Seconds { get; private set; }
    }

    /// <summary>A yield instruction that is waited on while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();
        private object _waitingOn;
        private float _resumeTime;
        private int _yieldFrame;

        internal Coroutine(IEnumerator routine)
        {
            _routines.Push(routine);
            _yieldFrame = -1;
        }

        /// <summary>True once the routine ran to its end; a stopped coroutine never becomes done.</summary>
        internal bool Done { get; private set; }

        internal bool Stopped { get; set; }

        /// <summary>Resumes the routine when what it yielded lets it, up to its next yield.</summary>
        internal void Step()
        {
            if (Done || Stopped || Time.frameCount <= _yieldFrame)
                return;
            if (_waitingOn is WaitForSeconds && Time.time < _resumeTime)
                return;
            var waitedCoroutine = _waitingOn as Coroutine;
            if (waitedCoroutine != null && !waitedCoroutine.Done)
                return;

            while (!Stopped)
            {
                var routine = _routines.Peek();
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.ToString());
                    Stopped = true;
                    return;
                }
                if (!more)
                {
                    _routines.Pop();
                    if (_routines.Count == 0)
                    {
                        Done = true;
                        return;
                    }
                    continue;
                }

                _waitingOn = routine.Current;
                _yieldFrame = Time.frameCount;
                var seconds = _waitingOn as WaitForSeconds;
                if (seconds != null)
                    _resumeTime = Time.time + seconds.Seconds;
                var nested = _waitingOn as IEnumerator;
                if (nested != null)
                    _routines.Push(nested);
                return;
            }
        }
    }
}
