// Stand-in for UnityEngine.Events: UnityAction and UnityEvent with runtime listeners (no inspector-wired calls).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A list of runtime listeners; Instantiate does not copy them, as Unity does not.</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Calls.Add(call);

        /// <summary>Calls the listeners in the order they were added; a listener added or removed meanwhile counts from the next call.</summary>
        public void Invoke()
        {
            foreach (var call in m_Calls.ToArray())
                call();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        [NonSerialized] private readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in m_Calls.ToArray())
                call(arg0);
        }
    }
}
