using System;
using UnityEngine;

namespace Advertisement
{
    /// <summary>
    /// Runs one delayed action on scaled time; the inherited CancelInvoke() cancels it.
    /// </summary>
    public class Delayer : MonoBehaviour
    {
        private Action _action;

        /// <summary>
        /// A new call replaces an action that has not run yet.
        /// </summary>
        public void Invoke(Action action, float time)
        {
            CancelInvoke();
            _action = action;
            Invoke("RunAction", time);
        }

        private void RunAction()
        {
            var action = _action;
            _action = null;
            if (action != null)
            {
                action();
            }
        }
    }
}
