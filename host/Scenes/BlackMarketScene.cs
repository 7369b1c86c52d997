using EngineStub;
using UI;
using UI.BlackMarket;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Scene data of "BlackMarket": the market panel, its Quit button, the doors' opener and its item prefab, whose hard
    /// price starts hidden (the panel shows it only for an item offered for hard currency). The rest of the item is
    /// placeholders; its buy buttons are wired in the prefab, which is not written, so they are reached with
    /// `call ItemPanel(Clone) ItemPanel.BuyItemForSoft` (or BuyItemForHard).
    /// </summary>
    public static class BlackMarketScene
    {
        public static void Build()
        {
            new GameObject("SceneContext").AddComponent<SceneContext>();

            var screen = new GameObject("BlackMarket");
            screen.AddComponent<Canvas>();
            var panel = screen.AddComponent<BlackMarketPanel>();
            Child<Button>("QuitButton", screen.transform).onClick.AddListener(panel.Quit);
            Set(panel, "_itemPanelPrefab", ItemPrefab());

            new GameObject("DoorOpener").AddComponent<DoorOpener>();
        }

        /// <summary>
        /// PremiumModuleMonitor's popup prefab: its buttons "GoToBlackMarket" and "Close" are wired in the inspector.
        /// </summary>
        public static PremiumModulePopup PremiumModulePopupPrefab()
        {
            var popup = Placeholders.Prefab("PremiumModulePopup", typeof(PremiumModulePopup)).GetComponent<PremiumModulePopup>();
            PrefabButtonCall.Add(Child<Button>("GoToBlackMarket", popup.transform), popup, nameof(PremiumModulePopup.GoToBlackMarket));
            PrefabButtonCall.Add(Child<Button>("Close", popup.transform), popup, nameof(PremiumModulePopup.Close));
            return popup;
        }

        /// <summary>A market item prefab, for any BlackMarketPanel's item prefab field.</summary>
        public static ItemPanel ItemPrefab()
        {
            var item = Placeholders.Prefab("ItemPanel", typeof(ItemPanel)).GetComponent<ItemPanel>();
            Get<GameObject>(item, "_hardPriceRoot").SetActive(false);
            return item;
        }
    }
}
