/*
 * Shows the icon only when friends claiming is not locked and the first-time flow state is
 * RemovedNoNeed or later; it re-checks at Start and on claim-available events, tutorial state
 * changes and player level changes.
 */
using Data;
using Events;
using Monitors;
using UnityEngine;

namespace UI.Icons
{
    public class FriendsClaimAvailableIcon : MonoBehaviour
    {
        /// <summary>
        /// All three subscriptions last from Awake to OnDestroy rather than from enable to disable,
        /// because Refresh deactivates this object and an inactive object still has to hear the
        /// event that turns it back on.
        /// </summary>
        private void Awake()
        {
            EventManager.Attach<FriendsClaimAvailableEvent>(OnFriendsClaimAvailable);
            BehaviourSingleton<FirstTimeFlow>.Instance.StateChanged += OnTutorialStateChanged;
            Singleton<PlayerData>.Instance.PlayerLevelChanged += PlayerLevelChanged;
        }

        private void PlayerLevelChanged()
        {
            Refresh();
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
            EventManager.Detach<FriendsClaimAvailableEvent>(OnFriendsClaimAvailable);
            BehaviourSingleton<FirstTimeFlow>.Instance.StateChanged -= OnTutorialStateChanged;
            Singleton<PlayerData>.Instance.PlayerLevelChanged -= PlayerLevelChanged;
        }

        private void OnFriendsClaimAvailable(FriendsClaimAvailableEvent friendsClaimAvailableEvent)
        {
            Refresh();
        }

        private void Refresh()
        {
            gameObject.SetActive(!FriendsClaimMonitor.ClaimLocked 
                && BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.State.RemovedNoNeed);
        }
    }
}
