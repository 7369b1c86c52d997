/*
 * Animates an experience gain. SetStats stores the gain, current experience and level, and draws
 * the starting ring fill. Animate then tweens the displayed number over half a second while a
 * coroutine adds the experience to the ring in steps, raising the level each time the ring fills.
 * For each level reached, it queues an inactive level-up popup, plus one inactive blueprint popup
 * for each blueprint that needs that level, in popupQueue for other code to show. isDone becomes
 * true once all of the gain has been added.
 */
using Data;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ExperienceCounter : MonoBehaviour
    {
        [SerializeField]
        private TimeoutPopup m_levelUpPopup;
        [SerializeField]
        private Image m_experienceCircleFill;
        [SerializeField]
        private Text m_playerLevelText;
        [SerializeField]
        private Text m_experienceAmount;
        [SerializeField]
        private BlueprintUnlockPopup m_blueprintUnlockPopupPrefab;

        private long m_experienceGained;
        private long m_playerExperience;
        private int m_playerLevel;

        private List<Popup.Popup> m_popupQueue = new List<Popup.Popup>();

        public List<Popup.Popup> popupQueue { get { return m_popupQueue; } }
        public Text experienceAmount { get { return m_experienceAmount; } }

        public bool isDone = false;

        public void SetStats(long experienceGained, long playerExperience, int playerLevel)
        {
            m_experienceGained = experienceGained;
            m_playerExperience = playerExperience;
            m_playerLevel = playerLevel;

            // The fill is experience over the requirement for the next level, so 300 of 1000 gives
            // 0.3.
            var fillAmount = ((float)m_playerExperience / (float)Settings.Instance.GetXPRequirementForLevel(m_playerLevel + 1));
            m_experienceCircleFill.fillAmount = fillAmount;
            experienceAmount.text = "0";
            m_playerLevelText.text = m_playerLevel.ToString();
        }

        public void Animate()
        {
            StartCoroutine(AnimationCoroutine());
        }

        private void SetExperienceAmount(int value)
        {
            m_experienceAmount.text = TextNumberDotDivider.Convert(value.ToString());
        }

        private IEnumerator AnimationCoroutine()
        {
            var experienceGained = m_experienceGained;
            var playerExperience = m_playerExperience;

            // With a target of 60 and a gain of 600, each step adds 10 and waits 0.5/60 s. The
            // ring therefore finishes in about the same half second as the number tween. Gains
            // smaller than the step count add 1 per step.
            var stepCount = Application.targetFrameRate;
            var xpPerFrame = experienceGained / stepCount;
            if (xpPerFrame < 1) xpPerFrame = 1;
            int level = m_playerLevel;

            // The tween starts from the number parsed from the displayed text, which is "0" after
            // SetStats. It is targeted at the text so OnDisable can kill it.
            DOVirtual
                  .Float(Convert.ToInt32(m_experienceAmount.text), m_experienceGained, 0.5f, value => SetExperienceAmount((int)value))
                  .SetTarget(m_experienceAmount)
                  .Play();
            isDone = false;
            while (experienceGained > 0)
            {
                // The last step is clamped to what remains, so the total added equals the gain
                // exactly.
                xpPerFrame = xpPerFrame > experienceGained ? experienceGained : xpPerFrame;
                playerExperience += xpPerFrame;
                experienceGained -= xpPerFrame;

                var xpToNextLevel = Settings.Instance.GetXPRequirementForLevel(level + 1);
                var fillAmount = (float)playerExperience / (float)xpToNextLevel;
                m_experienceCircleFill.fillAmount = fillAmount;

                // Subtracting the requirement carries leftover experience into the new level: 950
                // plus 100 against 1000 leaves 50. At most one level is gained per step.
                if (fillAmount >= 1.0f)
                {
                    level++;
                    m_playerLevelText.text = level.ToString();
                    playerExperience -= xpToNextLevel;

                    var popupLevelUp = Instantiate(m_levelUpPopup);
                    // Popups are created inactive and only queued; they are not shown here.
                    popupLevelUp.gameObject.SetActive(false);
                    popupLevelUp.transform.Find("LevelNumber").GetComponent<Text>().text = level.ToString();

                    m_popupQueue.Add(popupLevelUp);

                    var list = CustomScriptableObject<BlueprintDatabase>.Instance.values.Where(a => a.requiredLevel == level);
                    foreach (var value in list)
                    {
                        var popupNewBluePrint = Instantiate(m_blueprintUnlockPopupPrefab);

                        popupNewBluePrint.gameObject.SetActive(false);
                        popupNewBluePrint.blueprint = value;

                        m_popupQueue.Add(popupNewBluePrint);
                        Achievements.Instance.SetSeenShip(0);
                    }
                }

                if (experienceGained > 0)
                {
                    yield return new WaitForSeconds(0.5f / stepCount);
                }
            }

            isDone = true;
        }

        private void OnDisable()
        {
            DOTween.Kill(m_experienceAmount);
        }
    }
}
