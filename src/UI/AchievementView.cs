/*
 * Fills a scrolling list with one row per achievement. Each row is a copy of a template, given
 * localized title and description text and a locked or unlocked background sprite. The container
 * is then resized to fit every row, scrolled to the top, and the template is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI
{
    public class AchievementView : MonoBehaviour
    {
        [SerializeField]
        private Sprite m_lockedAchievement;
        [SerializeField]
        private Sprite m_unlockedAchievement;
        [SerializeField]
        private Transform m_container;
        [SerializeField]
        private RectTransform m_achievementTemplate;
        [SerializeField]
        private ScrollRect m_scrollRect;

        /// <summary>
        /// Each call adds rows without removing earlier ones. The template must have children named
        /// "Title" and "Desc" that carry Text components.
        /// </summary>
        public void Setup()
        {
            foreach (var achievement in Achievements.achievements)
            {
                var instance = Instantiate(m_achievementTemplate);
                // Passing false keeps the copy's local layout values instead of preserving its
                // world position under the new parent.
                instance.transform.SetParent(m_container, false);
                var title = instance.transform.Find("Title").GetComponent<Text>();
                var description = instance.transform.Find("Desc").GetComponent<Text>();
                var background = instance.GetComponent<Image>();

                title.text = Localizer.Instance.Convert(achievement.title);
                description.text = Localizer.Instance.Convert(achievement.description);

                if (Achievements.Instance.IsUnlocked(achievement.id))
                {
                    background.sprite = m_unlockedAchievement;
                }
                else
                {
                    background.sprite = m_lockedAchievement;
                }
            }

            // Only the height changes: template height times achievement count, so 12 rows of 80
            // units give 960, and the width is kept.
            var temp = m_container.GetComponent<RectTransform>().sizeDelta;
            m_container.GetComponent<RectTransform>().sizeDelta
                = new Vector2(temp.x, m_achievementTemplate.sizeDelta.y * Achievements.achievements.Count);

            // Reset scroll
            m_scrollRect.normalizedPosition = new Vector2(0.0f, 1.0f);

            // Hide template
            m_achievementTemplate.gameObject.SetActive(false);
        }
    }
}
