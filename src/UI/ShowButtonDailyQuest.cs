using UI.Popup;

using UnityEngine;
using UnityEngine.UI;

using Zenject;


namespace UI
{
    /// <summary>
    /// A button that opens the daily activities popup. On Start it deactivates itself unless the
    /// player is at least level 3 and the first-time flow has reached the post-first-win popup
    /// state.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ShowButtonDailyQuest : MonoBehaviour
    {
        [Inject]
        private PopupManager _popupManager;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() => _popupManager.ShowDailyActivitiesPopup());
        }

        private void Start()
        {
            bool isPlayerLevelEnough = Data.PlayerData.Instance.PlayerLevel >= 3;
            // Compares enum values, so any state declared after that one also counts as available.
            bool isQuestAvailable = FirstTimeFlow.Instance.GetCurrentState() >= FirstTimeFlow.State.PopupAfterWinFirstBattleIsOpened;
            gameObject.SetActive(isPlayerLevelEnough && isQuestAvailable);
        }
    }
}
