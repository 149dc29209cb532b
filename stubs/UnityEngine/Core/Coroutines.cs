// Stand-in for UnityEngine (Unity engine core): Coroutine and yield instructions, AsyncOperation.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal object _wait;
        internal int _frame;
        internal double _until;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double _until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                // Reset does not clear this deadline here, since only a finished wait does so,
                // whereas Unity's Reset restarts the timer.
                if (_until < 0) _until = Time._unscaled + waitTime;
                if (Time._unscaled + 1e-5 < _until) return true;
                _until = -1;
                return false;
            }
        }
    }

    public class AsyncOperation
    {
        internal bool _done;
        public bool isDone => _done;
    }
}
