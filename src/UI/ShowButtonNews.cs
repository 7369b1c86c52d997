/*
 * On enable, hides the news button unless the player is level 3 or higher, the first-time flow has
 * reached FirstBattle and the settings allow the button.
 */
using FlowState = FirstTimeState;
using Data;
using UnityEngine;
using Zenject;

namespace UI
{
    public class ShowButtonNews : MonoBehaviour
    {
        [Inject]
        private PlayerData _playerData;
        
        [Inject]
        private Settings _settings;

        private void OnEnable()
        {
            var isVisible = _playerData.PlayerLevel >= 3 && BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FlowState.FirstBattle;
            
            isVisible &= _settings.VisibleButtonNews;
            
            gameObject.SetActive(isVisible);
        }
    }
}
