using UI;
using UnityEngine;
using UnityEngine.UI;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Scene data of the achievement list (UI.AchievementView) in the profile tab: its row template, which Setup copies
    /// once per achievement and hides afterwards, so it sits active in the list's container with its "Title" and "Desc"
    /// texts and the Image whose sprite tells a locked row from an unlocked one. The list opens from the profile's
    /// "AchievementsButton", which fills it (Setup).
    /// </summary>
    public static class AchievementParts
    {
        public static void Build(Transform tab)
        {
            var view = Child<AchievementView>("AchievementList", tab);
            var scroll = Child<ScrollRect>("Scroll", view.transform);
            var container = Child<RectTransform>("Content", scroll.transform);
            var template = Child<Image>("AchievementTemplate", container);
            Child<Text>("Title", template.transform);
            Child<Text>("Desc", template.transform);
            Set(view, "m_scrollRect", scroll);
            Set(view, "m_container", container);
            Set(view, "m_achievementTemplate", template.GetComponent<RectTransform>());
            view.gameObject.SetActive(false);
            Child<Button>("AchievementsButton", tab).onClick.AddListener(() =>
            {
                view.gameObject.SetActive(true);
                view.Setup();
            });
        }
    }
}
