using EngineStub;
using UI;
using UI.Buttons;
using UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Scene data of the shipyard (PlayerMenu scene, under the Shipyard tab): the screen "Shipyard UI" with its four
    /// panels, the module drag handler and the tutorial hand; and three world roots: "Ships" (the row of ships, shown
    /// while the screen is), the world camera "Camera" (the main camera, which frames the shown slot and swipes along
    /// the row) and the "UI Camera" that the tutorial hand maps through.
    ///   Shipyard UI/YardUI: ShipName, PreviousSlot, NextSlot, LockedSlot/BuySlotButton, RepairTimer/Container/{Time,
    ///     Cost, InstantRepair, RepairForAdButton, FreeRepairButton}, BottomNav/{BuyShipButton, EditShipButton,
    ///     ModsButton, BattleButton, PracticeButton, SellShipButton}, BuyTrialShipButton (the trial ship's buy offer)
    ///   Shipyard UI/BuyUI: Categories (one button per ship category), BuyNewShipUI/{Name, Level, SoftPrice, HardPrice,
    ///     Buy, BuyHard, Previous, Next}, Back
    ///   Shipyard UI/BuildUI: ModulePicker (a panel of module buttons, or of category buttons "CategoryButton: Weapons"
    ///     that open the panel "Weapons" with its BackButton), CostPanel/{Accept, Cancel}, UndoButton
    ///   Shipyard UI/ModsUI: Mods (one button per modification), ModName, Purchase/{Cost, Buy}, Back; a bought one shows
    ///     "ModUnlockedPopup(Clone)/Ok"
    /// </summary>
    public static class ShipyardParts
    {
        public static ShipyardUI Build(Transform tabRoot)
        {
            var cameraObject = new GameObject("Camera") { tag = "MainCamera" };
            cameraObject.transform.position = new Vector3(0, 0, -15);
            cameraObject.AddComponent<Camera>().orthographicSize = 6;
            cameraObject.AddComponent<BuildCamera>();
            cameraObject.AddComponent<BuildCameraController>();
            new GameObject("UI Camera").AddComponent<Camera>();

            var root = Child("Shipyard UI", tabRoot);
            var tabs = root.AddComponent<ShipyardTabControl>();
            var ui = root.AddComponent<ShipyardUI>();
            Set(ui, "m_tabControl", tabs);
            Set(ui, "m_shipPrefab", ShipParts.Prefab());
            Set(ui, "m_shipsRoot", new GameObject("Ships").transform);
            Set(ui, "m_replacePopupPrefab", ReplacePopupPrefab());

            Child<ModuleUIHandler>("ModuleUIHandler", root.transform);
            Child<MouseOverFix>("MouseOverFix", root.transform);
            Child<HelpModuleDrag>("HelpModuleDrag", root.transform);

            BuildYard(ui, Tab(root.transform, "YardUI", ShipyardTabType.Yard));
            BuildBuy(ui, Tab(root.transform, "BuyUI", ShipyardTabType.Buy));
            BuildBuild(ui, Tab(root.transform, "BuildUI", ShipyardTabType.Build));
            BuildMods(ui, Tab(root.transform, "ModsUI", ShipyardTabType.Mods));
            return ui;
        }

        private static Transform Tab(Transform parent, string name, ShipyardTabType type)
        {
            var tab = Child<ShipyardTab>(name, parent);
            Set(tab, "_type", type);
            return tab.transform;
        }

        private static Button Button(string name, Transform parent)
        {
            return Child<Button>(name, parent);
        }

        private static void BuildYard(ShipyardUI ui, Transform yard)
        {
            Set(ui, "m_shipNameText", Child<Text>("ShipName", yard));
            Set(ui, "m_previousSlotButton", Button("PreviousSlot", yard));
            Set(ui, "m_nextSlotButton", Button("NextSlot", yard));
            var locked = Child("LockedSlot", yard);
            Set(ui, "m_lockedSlotPanel", locked);
            Set(ui, "m_buySlotButton", Button("BuySlotButton", locked.transform));

            var repair = Child<RepairTimer>("RepairTimer", yard);
            var container = Child("Container", repair.transform);
            Set(repair, "_container", container);
            Set(repair, "_timeText", Child<Text>("Time", container.transform));
            Set(repair, "_costText", Child<Text>("Cost", container.transform));
            Set(repair, "_instantRepairButton", Button("InstantRepair", container.transform));
            var adRepair = Button("RepairForAdButton", container.transform).gameObject.AddComponent<RepairForAdvertisementButton>();
            Set(adRepair, "_rootObject", adRepair.gameObject);
            // Shown with the timer only: its chest repairs are for a ship under repair.
            Button("FreeRepairButton", container.transform).gameObject.AddComponent<UI.Controls.FreeRepairButton>();

            var nav = Child("BottomNav", yard).transform;
            Set(ui, "m_buyShipButton", Button("BuyShipButton", nav));
            Set(ui, "m_editShipButton", Button("EditShipButton", nav));
            Set(ui, "m_modsButton", Button("ModsButton", nav));
            Set(ui, "m_battleButton", Button("BattleButton", nav));
            Set(ui, "m_practiceButton", Button("PracticeButton", nav));
            var sell = Child<SellModulesButton>("SellShipButton", nav);
            sell.gameObject.AddComponent<Button>();
            Set(sell, "_content", Child("Content", sell.transform));

            var buyTrial = Button("BuyTrialShipButton", yard).gameObject.AddComponent<BuyShipButton>();
            Set(buyTrial, "_animator", buyTrial.gameObject.AddComponent<Animator>());
            Set(buyTrial, "_timeLeft", Child<Text>("TimeLeft", buyTrial.transform));
        }

        private static void BuildBuy(ShipyardUI ui, Transform buy)
        {
            var selector = Child<ShipPurchaseCategorySelector>("Categories", buy);
            var template = Button("CategoryButtonTemplate", selector.transform);
            Child<Text>("Text", template.transform);
            template.gameObject.SetActive(false);
            Set(selector, "m_categoryButtonTemplate", template);
            Set(selector, "m_container", selector.transform);

            var panelObject = Child("BuyNewShipUI", buy);
            panelObject.SetActive(false);
            var panel = panelObject.AddComponent<ShipInfoPanel>();
            Set(panel, "m_nameText", Child<Text>("Name", panelObject.transform));
            Set(panel, "m_levelText", Child<Text>("Level", panelObject.transform));
            Set(panel, "m_softPriceText", Child<Text>("SoftPrice", panelObject.transform));
            Set(panel, "m_hardPriceText", Child<Text>("HardPrice", panelObject.transform));
            Set(panel, "m_shipImage", Child<Image>("ShipImage", panelObject.transform));
            Set(panel, "m_buyButton", Button("Buy", panelObject.transform));
            Set(panel, "m_buyHardButton", Button("BuyHard", panelObject.transform));
            Set(panel, "m_previousButton", Button("Previous", panelObject.transform));
            Set(panel, "m_nextButton", Button("Next", panelObject.transform));
            Set(panel, "m_categorySelector", selector);
            Set(selector, "m_shipInfoPanel", panel);

            Set(ui, "m_categorySelector", selector);
            Set(ui, "m_shipInfoPanel", panel);
            Set(ui, "m_buyBackButton", Button("Back", buy));
        }

        private static void BuildBuild(ShipyardUI ui, Transform build)
        {
            var picker = Child<RectTransform>("ModulePicker", build).gameObject.AddComponent<ModulePicker>();
            // A panel's "BackButton" slides it away; a category button opens its panel.
            var category = Placeholders.Prefab("ModuleCategoryPrefab", typeof(ModuleCategory)).GetComponent<ModuleCategory>();
            PrefabButtonCall.Add(Get<Button>(category, "m_backButton"), category, nameof(ModuleCategory.Hide));
            var categoryButton = Get<ModuleCategoryButton>(category, "m_categoryButtonPrefab");
            PrefabButtonCall.Add(categoryButton.gameObject.AddComponent<Button>(), categoryButton, nameof(ModuleCategoryButton.MouseDown));
            Set(picker, "m_moduleCategoryPrefab", category);
            var cost = Child("CostPanel", build).transform;
            Set(ui, "m_acceptBuildButton", Button("Accept", cost));
            Set(ui, "m_cancelBuildButton", Button("Cancel", cost));
            var undo = Button("UndoButton", build);
            undo.gameObject.AddComponent<BuildUndoButton>();
            Set(ui, "m_undoButton", undo);
        }

        private static void BuildMods(ShipyardUI ui, Transform mods)
        {
            var modUi = mods.gameObject.AddComponent<ModUI>();
            Set(modUi, "m_defaultColor", Color.white);
            Set(modUi, "m_ownedColor", new Color(0.4f, 1f, 0.4f, 1f));
            var template = Button("ModButtonTemplate", mods);
            Child<Text>("Text", template.transform);
            template.gameObject.SetActive(false);
            Set(modUi, "m_modButtonTemplate", template.gameObject);
            Set(modUi, "m_modButtonContainer", Child("Mods", mods).transform);
            Set(modUi, "m_modName", Child<Text>("ModName", mods));
            var purchase = Child("Purchase", mods);
            Set(modUi, "m_purchaseContainer", purchase);
            Set(modUi, "m_cost", Child<Text>("Cost", purchase.transform));
            var buy = Button("Buy", purchase.transform);
            buy.onClick.AddListener(modUi.BuyMod);
            Set(modUi, "m_purchase", buy);
            var unlocked = Placeholders.Prefab("ModUnlockedPopup", typeof(UI.Popup.Popup)).GetComponent<UI.Popup.Popup>();
            PrefabButtonCall.Add(Child<Button>("Ok", unlocked.transform), unlocked, nameof(UI.Popup.Popup.Close));
            Set(modUi, "m_modUnlockedPopup", unlocked);
            Set(ui, "m_modsBackButton", Button("Back", mods));
        }

        /// <summary>
        /// The module info popup (PopupManager's prefab): "SimpleContainer" (name, description, category icon, the
        /// defence or weapon ratings, and five dots for each of durability, damage, power use and power generation),
        /// "ExpertContainer" (name, icon and the stats text), the size grid and a "Close" button.
        /// </summary>
        public static ModuleInfoPopup ModuleInfoPopupPrefab()
        {
            var popup = Placeholders.Prefab("ModuleInfoPopup", typeof(ModuleInfoPopup)).GetComponent<ModuleInfoPopup>();
            var simple = Get<GameObject>(popup, "m_simpleContainer").transform;
            var expert = Get<GameObject>(popup, "m_expertContainer").transform;
            foreach (var field in new[] { "m_simpleModuleName", "m_simpleModuleDescription", "m_simpleIcon" })
                Get<Component>(popup, field).transform.SetParent(simple, false);
            foreach (var field in new[] { "m_expertModuleName", "m_expertData", "m_expertIcon" })
                Get<Component>(popup, field).transform.SetParent(expert, false);
            var defense = Get<GameObject>(popup, "m_defenseContainer").transform;
            defense.SetParent(simple, false);
            foreach (var field in new[] { "m_defenseBallistic", "m_defenseMissile", "m_defenseEnergy" })
                Get<Component>(popup, field).transform.SetParent(defense, false);
            var weapon = Get<GameObject>(popup, "m_weaponContainer").transform;
            weapon.SetParent(simple, false);
            foreach (var field in new[] { "m_weaponArmor", "m_weaponShield" })
                Get<Component>(popup, field).transform.SetParent(weapon, false);
            foreach (var (container, dots) in new[] { ("m_durabilityContainer", "m_durabilityDots"), ("m_damageContainer", "m_damageDots"), ("m_powerUseContainer", "m_powerDots"), ("m_powerGenContainer", "m_powerGenDots") })
            {
                var parent = Get<GameObject>(popup, container).transform;
                parent.SetParent(simple, false);
                var list = new System.Collections.Generic.List<Image>();
                for (var i = 0; i < 5; i++)
                    list.Add(Child<Image>("Dot" + (i + 1), parent));
                Set(popup, dots, list);
            }
            Get<Component>(popup, "m_techYes").transform.SetParent(Get<Transform>(popup, "m_techUnlockContainer"), false);
            Get<Component>(popup, "m_techUnlockPrice").transform.SetParent(Get<Transform>(popup, "m_techUnlockContainer"), false);
            PrefabButtonCall.Add(Child<Button>("Close", popup.transform), popup, nameof(ModuleInfoPopup.Close));
            return popup;
        }

        /// <summary>
        /// The trade popup (PopupManager's prefab): "MessageText", "HardReward", "Yes" trades the ship (and shows "ShipClearedPopup(Clone)"
        /// with its "Ok"), "No" keeps it.
        /// </summary>
        public static UI.Popup.TradeShipPopup TradeShipPopupPrefab()
        {
            var popup = Placeholders.Prefab("TradeShipPopup", typeof(UI.Popup.TradeShipPopup)).GetComponent<UI.Popup.TradeShipPopup>();
            Get<Text>(popup, "m_messageText").text = "%PLAYER%, trade this ship for celestium? The slot is left empty.";
            PrefabButtonCall.Add(Child<Button>("Yes", popup.transform), popup, nameof(UI.Popup.TradeShipPopup.Yes));
            PrefabButtonCall.Add(Child<Button>("No", popup.transform), popup, nameof(UI.Popup.Popup.Close));
            Object.DestroyImmediate(Get<UI.Popup.Popup>(popup, "m_shipClearedPopup").gameObject);
            var cleared = Placeholders.Prefab("ShipClearedPopup", typeof(UI.Popup.Popup)).GetComponent<UI.Popup.Popup>();
            PrefabButtonCall.Add(Child<Button>("Ok", cleared.transform), cleared, nameof(UI.Popup.Popup.Close));
            Set(popup, "m_shipClearedPopup", cleared);
            return popup;
        }

        /// <summary>
        /// The need-to-repair popup (PopupManager's prefab): "RepairTimer" and "RepairCostText", "Repair" repairs at
        /// once for the cost, "Close" closes.
        /// </summary>
        public static UI.Popup.NeedToRepairPopup NeedToRepairPopupPrefab()
        {
            var popup = Placeholders.Prefab("NeedToRepairPopup", typeof(UI.Popup.NeedToRepairPopup)).GetComponent<UI.Popup.NeedToRepairPopup>();
            PrefabButtonCall.Add(Child<Button>("Repair", popup.transform), popup, nameof(UI.Popup.NeedToRepairPopup.Repair));
            PrefabButtonCall.Add(Child<Button>("Close", popup.transform), popup, nameof(UI.Popup.Popup.Close));
            return popup;
        }

        /// <summary>
        /// The replace popup: "Background/Ok" accepts, "Background/Cancel" keeps the ship.
        /// </summary>
        private static ReplacePopup ReplacePopupPrefab()
        {
            var popup = Placeholders.Prefab("ReplacePopup", typeof(ReplacePopup)).GetComponent<ReplacePopup>();
            var background = Child("Background", popup.transform);
            PrefabButtonCall.Add(Child<Button>("Ok", background.transform), popup, nameof(ReplacePopup.Accept));
            PrefabButtonCall.Add(Child<Button>("Cancel", background.transform), popup, nameof(ReplacePopup.Cancel));
            var text = Get<Text>(popup, "m_text");
            text.transform.SetParent(background.transform, false);
            text.text = "%REPLACE_SHIP_WITH%";
            return popup;
        }
    }

    /// <summary>
    /// A button of a prefab wired in the inspector to a method of the prefab (its parameters left at their defaults):
    /// Instantiate copies no runtime listeners, so each copy wires its own button, when it wakes, to its own (remapped)
    /// target.
    /// </summary>
    public sealed class PrefabButtonCall : MonoBehaviour
    {
        [SerializeField] private Component m_target;
        [SerializeField] private string m_method;

        public static void Add(Button button, Component target, string method)
        {
            var call = button.gameObject.AddComponent<PrefabButtonCall>();
            call.m_target = target;
            call.m_method = method;
        }

        private void Awake()
        {
            var method = System.Linq.Enumerable.First(m_target.GetType().GetMethods(), m => m.Name == m_method && System.Linq.Enumerable.All(m.GetParameters(), p => p.IsOptional));
            var args = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(method.GetParameters(), p => p.DefaultValue));
            GetComponent<Button>().onClick.AddListener(() => method.Invoke(m_target, args));
        }
    }
}
