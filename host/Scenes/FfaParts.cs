using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Scene data of the FFA window (PlayerMenu scene): the setup screen (FFASetup, whose empty-slot icon the fleet
    /// views show) and the battle replay (FFABattle, inactive until PlayerMenu.GoToFFA shows it: enabling it starts the
    /// replay). Five fleets (the player's first) of three ship slots each; every fleet flag container holds a "Flag"
    /// image, every slot icon is an "Icon" image in its own slot object, the kill/loss slot template has an "Icon".
    /// </summary>
    public static class FfaParts
    {
        public const int Fleets = 5;
        public const int ShipsPerFleet = 3;

        /// <summary>Adds the FFA window under the parent and returns its FFABattle (inactive).</summary>
        public static FFABattle Build(Transform parent)
        {
            var window = BattleScene.Child("FFA", parent);
            window.AddComponent<FFASetup>();

            var battleObject = BattleScene.Child("FFABattle", window.transform);
            battleObject.SetActive(false);
            var battle = battleObject.AddComponent<FFABattle>();
            // FFABattle's level-up popup (unused by its code) is a prefab, not a blank child in the window.
            BattleScene.Set(battle, "m_levelUpPopup", BattleScene.LevelUpPopupPrefab());

            var colors = new[] { Color.green, Color.red, Color.blue, Color.yellow, Color.magenta };
            var views = new FFAFleetView[Fleets];
            var names = new Text[Fleets];
            var flags = new RectTransform[Fleets];
            for (var i = 0; i < Fleets; i++)
            {
                var fleet = BattleScene.Child("Fleet" + i, battleObject.transform);
                names[i] = BattleScene.Child("Name", fleet.transform).AddComponent<Text>();
                var flagContainer = BattleScene.Child("Attacks", fleet.transform);
                BattleScene.Child("Flag", flagContainer.transform).AddComponent<Image>();
                flags[i] = (RectTransform)flagContainer.transform;

                var view = fleet.AddComponent<FFAFleetView>();
                var icons = new System.Collections.Generic.List<Image>();
                for (var s = 0; s < ShipsPerFleet; s++)
                {
                    var slot = BattleScene.Child("Slot" + s, fleet.transform);
                    icons.Add(BattleScene.Child("Icon", slot.transform).AddComponent<Image>());
                }
                BattleScene.Set(view, "m_slotIcons", icons);
                BattleScene.Set(view, "m_destroyedIcon", Template("DestroyedIcon", fleet.transform));
                BattleScene.Set(view, "m_destroyedIconSlot0", Template("DestroyedIconBig", fleet.transform));
                views[i] = view;
            }
            BattleScene.Set(battle, "m_teamColors", colors);
            BattleScene.Set(battle, "m_fleetViews", views);
            BattleScene.Set(battle, "m_fleetNames", names);
            BattleScene.Set(battle, "m_fleetIconContainers", flags);

            var slotTemplate = Template("SlotTemplate", battleObject.transform);
            BattleScene.Child("Icon", slotTemplate.transform).AddComponent<Image>();
            BattleScene.Set(battle, "m_slotTemplate", slotTemplate);
            var attackIcon = Template("AttackIconTemplate", battleObject.transform);
            BattleScene.Set(battle, "m_attackIconTemplate", attackIcon.AddComponent<Image>());

            var rewards = BattleScene.Child("RewardsButton", battleObject.transform).AddComponent<Button>();
            rewards.onClick.AddListener(battle.ShowRewards);
            BattleScene.Set(battle, "m_rewardsButton", rewards);
            var seen = BattleScene.Child("SeenRewardsButton", battleObject.transform).AddComponent<Button>();
            seen.onClick.AddListener(() => battleObject.SetActive(false));
            BattleScene.Set(battle, "m_seenRewardsButton", seen);

            var counter = BattleScene.Child("ExperienceCounter", battleObject.transform).AddComponent<ExperienceCounter>();
            BattleScene.Set(counter, "m_levelUpPopup", BattleScene.LevelUpPopupPrefab());
            BattleScene.Set(battle, "m_experienceCounter", counter);
            return battle;
        }

        /// <summary>An inactive child that the code copies and shows.</summary>
        internal static GameObject Template(string name, Transform parent)
        {
            var go = BattleScene.Child(name, parent);
            go.SetActive(false);
            return go;
        }
    }
}
