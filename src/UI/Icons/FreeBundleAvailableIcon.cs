/*
 * Shows the icon only when the free bundle is not locked and the first-time flow has reached
 * RemovedNoNeed or a later state, and re-evaluates this at Start and on every free-bundle event or
 * tutorial state change.
 */
using Events;
using Monitors;
using UnityEngine;

namespace UI.Icons
{
    public class FreeBundleAvailableIcon : MonoBehaviour
    {
        /// <summary>
        /// Handlers are attached in Awake and removed in OnDestroy, so they keep firing while
        /// Refresh has the object deactivated and can reactivate it.
        /// </summary>
        private void Awake()
        {
            EventManager.Attach<FreeBundleAvailableEvent>(OnFreeBundleAvailable);
            BehaviourSingleton<FirstTimeFlow>.Instance.StateChanged += OnTutorialStateChanged;
        }

        private void OnTutorialStateChanged()
        {
            Refresh();
        }

        private void Start()
        {
            Refresh();
        }

        private void OnDestroy()
        {
            EventManager.Detach<FreeBundleAvailableEvent>(OnFreeBundleAvailable);
            BehaviourSingleton<FirstTimeFlow>.Instance.StateChanged -= OnTutorialStateChanged;
        }

        private void OnFreeBundleAvailable(FreeBundleAvailableEvent freeBundleAvailableEvent)
        {
            Refresh();
        }

        private void Refresh()
        {
            gameObject.SetActive(!FreeBundleMonitor.FreeBundleLocked
                && BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.State.RemovedNoNeed);
        }
    }
}
