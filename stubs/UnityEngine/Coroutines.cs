// Stand-in for Unity's coroutine yield instructions: what a coroutine waits for, resumed by the headless frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    // A running coroutine: a stack of enumerators (nested ones on top).
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal IEnumerator m_routine;
        internal string m_method;
        internal bool m_done;
        internal object m_wait;          // what it waits for now
        internal int m_frame;            // frame in which it yielded
        internal float m_until;          // WaitForSeconds: game time to resume at
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // A scene load in progress (done on a later frame), or an unload of assets (done at once).
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        internal float m_progress;
        public bool isDone { get { return m_done; } }
        public float progress { get { return m_progress; } }
        public bool allowSceneActivation = true;
        internal void Finish() { m_done = true; m_progress = 1f; }
    }
}
