/*
 * Lets the player browse and buy modifications for the ship currently chosen in the shipyard.
 * Owned mods are the bits of ship.Mods, with bit i standing for mod i. Each mod gets a button
 * labelled with a Roman numeral and coloured by whether it is owned. Selecting a mod highlights it
 * on the ship and shows its name and hard-currency cost. The purchase panel appears only for mods
 * that are not owned. BuyMod checks the player's currency, asks the server to upgrade, and handles
 * one ShipUpgradeEvent. On success it stores the new currency and mod mask, shows a popup and
 * rebuilds the buttons.
 */
using System;
using System.Collections.Generic;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI
{
    public class ModUI : MonoBehaviour
    {
        [Serializable]
        private class ModUILocales
        {
            public string selectNotificationId          = "%SELECT_MODIFICATION%";
            public string ownedId                       = "%OWNED%";
        }

        [SerializeField]
        private Text m_cost;
        [SerializeField]
        private Text m_modName;
        [SerializeField]
        private string ownedStringFormat = " ({0})";
        [SerializeField]
        private Button m_purchase;
        [SerializeField]
        private GameObject m_modButtonTemplate;
        [SerializeField]
        private Transform m_modButtonContainer;
        [SerializeField]
        private GameObject m_purchaseContainer;
        [SerializeField]
        private Sprite m_selectedButtonSprite;
        [SerializeField]
        private Sprite m_deselectedButtonSprite;
        [SerializeField]
        private Color m_ownedColor;
        [SerializeField]
        private Color m_defaultColor;
        [SerializeField]
        private Popup.Popup m_modUnlockedPopup;
        [SerializeField]
        private ModUILocales locales;

        private List<Button> m_buttons = new List<Button>();
        private int m_lastModIndex;

        private void OnEnable()
        {
            var ship = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();
            // With no current ship, the previous buttons and texts are left as they are.
            if (ship == null) return;

            foreach (Transform child in m_modButtonContainer)
                Destroy(child.gameObject);
            // A mask of 0 highlights no mod until one is selected.
            ship.HighLightMod(0);
            ship.PreviewMods();
            ship.ShowGrid(false);
            m_modName.text = Localizer.Instance.Convert(locales.selectNotificationId);
            m_modName.color = m_defaultColor;
            m_purchaseContainer.SetActive(false);

            CreateButtons();
        }

        private void CreateButtons()
        {
            var ship = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();

            while (m_buttons.Count > 0)
            {
                Destroy(m_buttons[0].gameObject);
                m_buttons.RemoveAt(0);
            }

            for (int i = 0; i < ship.ModCount(); i++)
            {
                var mask = 1 << i;
                var hasMod = (ship.Mods & mask) == mask;
                // A for loop shares a single i across all iterations. Without this copy, every
                // listener would call SelectMod with ModCount().
                var copy = i;
                var button = Instantiate(m_modButtonTemplate);
                var buttonComponent = button.GetComponent<Button>();
                var text = button.transform.Find("Text").GetComponent<Text>();
                buttonComponent.onClick.AddListener(() => SelectMod(copy));
                text.text = Utils.StringUtil.ToRoman(i + 1);
                text.color = hasMod ? m_ownedColor : m_defaultColor;
                button.transform.SetParent(m_modButtonContainer, false);
                button.gameObject.SetActive(true);
                m_buttons.Add(buttonComponent);
            }
        }

        private void SelectMod(int index)
        {
            var mask = 1 << index;
            var ship = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();
            ship.HighLightMod(mask);
            ship.ShowGrid(false);
            m_lastModIndex = index;

            foreach (Button button in m_buttons)
            {
                button.image.sprite = m_deselectedButtonSprite;
            }

            // The list index matches the mod index because buttons are added in mod order.
            m_buttons[index].image.sprite = m_selectedButtonSprite;

            // The purchase panel is shown only when the mod's bit is clear.
            m_purchaseContainer.SetActive((ship.Mods & mask) == 0);

            var hasMod = (ship.Mods & mask) == mask;
            var cost = ship.GetModHardCost(index);
            m_cost.text = cost.ToString();
            m_modName.color = hasMod ? m_ownedColor : m_defaultColor;
            // Owned mods get the localized owned label appended through ownedStringFormat, which
            // defaults to " ({0})".
            m_modName.text = Localizer.Instance.Convert(ship.GetModName(index)) + (hasMod ? string.Format(ownedStringFormat, Localizer.Instance.Convert(locales.ownedId)) : "");
        }

        /// <summary>
        /// This acts on the mod chosen by the last SelectMod call. The local currency check only
        /// decides whether the request is sent at all.
        /// </summary>
        public void BuyMod()
        {
            var ship = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();
            var cost = ship.GetModHardCost(m_lastModIndex);

            if (cost > Singleton<Data.PlayerData>.Instance.HardCurrency)
            {
                PopupManager.Instance.ShowNotEnoughHard();
                return;
            }

            // Attaching before the request means a reply raised during UpgradeShip is still
            // handled. OnShipUpgraded detaches itself, so each attempt handles exactly one event.
            EventManager.Attach<ShipUpgradeEvent>(OnShipUpgraded);
            ServerManager.Instance.UpgradeShip(m_lastModIndex, NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlot);
            PopupManager.Instance.ShowLoadPopup();
            AnalyticsManager.Instance.TrackCurrencyUse("ModPurchase", cost, 0, ship.blueprintId);

            TrackerManager.Instance.PrepareEvent(TrackEventName.TE_BuyShipUpgrade);
            TrackerManager.Instance.AddEventAttribute("Ship", ship.blueprintId);
            TrackerManager.Instance.AddEventAttribute("ShipUpgrade", m_lastModIndex);
            TrackerManager.Instance.FlushPreparedEvent();
        }

        private void OnShipUpgraded(ShipUpgradeEvent e)
        {
            EventManager.Detach<ShipUpgradeEvent>(OnShipUpgraded);
            PopupManager.Instance.HideLoadPopup();

            // On failure, only the load popup is hidden and nothing else changes.
            if (e.Success)
            {
                Singleton<Data.PlayerData>.Instance.HardCurrency = e.NewHardValue;
                PopupManager.Instance.ShowCustomPopup(Instantiate(m_modUnlockedPopup), false);
                var ship = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();
                var mask = 1 << m_lastModIndex;
                ship.ShowMod(mask);
                m_purchaseContainer.SetActive(false);
                // Saves the ship's current mod mask for the selected shipyard slot.
                Shipyard.Instance.SetMods(NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlot, ship.Mods);
                m_modName.color = m_ownedColor;
                // The owned label is appended to the name that is already displayed.
                m_modName.text += string.Format(ownedStringFormat, Localizer.Instance.Convert(locales.ownedId));

                // Rebuilds the buttons so their colours follow ship.Mods. This also drops the
                // selected sprite.
                CreateButtons();
            }
        }
    }
}
