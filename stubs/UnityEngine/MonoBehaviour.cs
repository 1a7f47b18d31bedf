// Stand-in for the game engine: behaviours and their coroutines.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// A running coroutine; yielding it waits until it ends. One that is stopped never ends.
    /// </summary>
    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal bool stopped;
        internal int resumeFrame;
        internal float resumeTime = -1;
        internal Coroutine waitingFor;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.startCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            // A name with no parameterless method behind it throws a NullReferenceException here,
            // while Unity logs an error and starts no coroutine.
            var routine = (IEnumerator)Engine.findMethod(GetType(), methodName).Invoke(this, null);
            return Engine.startCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.stopCoroutines(c => c.owner == this && c.methodName == methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.stopCoroutines(c => c == routine);
        }

        public void StopAllCoroutines()
        {
            Engine.stopCoroutines(c => c.owner == this);
        }
    }
}
