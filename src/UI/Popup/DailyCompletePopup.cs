/*
 * Shows daily-task rewards. SetRewards marks the modal window active and writes the formatted soft
 * and hard amounts. It passes the experience gain, with the player's current experience and level,
 * to the ExperienceCounter and animates it. A coroutine then waits until the counter is done and
 * hands any popups it queued to PopupManager.
 */
using System.Collections;
using System.Collections.Generic;
using Data;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class DailyCompletePopup : Popup {

        [SerializeField]
        private Text m_softCount;
        [SerializeField]
        private Text m_hardCount;
        [SerializeField] 
        private ExperienceCounter m_experienceCounter;
        
        
        public void SetRewards(int hard, int soft, long exp)
        {
            PlayerMenu.SetModalWindowActive(true);
            m_softCount.text = TextNumberDotDivider.Convert (soft.ToString ());
            m_hardCount.text = TextNumberDotDivider.Convert (hard.ToString ());
            m_experienceCounter.SetStats (exp, Singleton<PlayerData>.Instance.PlayerExperience, Singleton<PlayerData>.Instance.PlayerLevel);
            m_experienceCounter.Animate ();
            
            StartCoroutine (WaitForCounter ());
        }
        
        private IEnumerator WaitForCounter()
        {
            // The check runs every 0.1 seconds rather than every frame.
            while (!m_experienceCounter.isDone)
                yield return new WaitForSeconds (0.1f);

            if (m_experienceCounter.popupQueue.Count > 0)
                BehaviourSingleton<PopupManager>.Instance.ShowPopupQueue (m_experienceCounter.popupQueue, null);
        }
    }
}
