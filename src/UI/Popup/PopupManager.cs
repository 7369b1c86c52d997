using System;
using System.Collections.Generic;
using Data;
using Data.FreeOffers;
using Data.StarterPack;
using ShipBuilding.Modules;
using SpecialOffers;
using UI.SpecialOffers;
using UnityEngine;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    /// <summary>
    /// Shows the game's popups on its own canvas, above every scene. Each Show* call makes its popup from a prefab through
    /// the container (so injected popups get their fields), fills it and shows it. The manager keeps the shown popups in
    /// order: Escape goes to the top one, and queued popups follow one another as each closes.
    /// </summary>
    public class PopupManager : BehaviourSingleton<PopupManager>
    {
        /// <summary>
        /// A shown popup and how the manager may treat it.
        /// </summary>
        private class ShownPopup
        {
            public Popup popup;
            public bool canClose;
            public bool destroyWithProgressBar;
        }

        /// <summary>
        /// A queued popup; the callback of a queue runs when its last popup closes.
        /// </summary>
        private class QueuedPopup
        {
            public Popup popup;
            public Action onQueueClosed;
        }

        [SerializeField] private Canvas m_canvas;

        [SerializeField] private GenericPopup m_okPopupPrefab;
        [SerializeField] private MessagePopup m_warningPopupPrefab;
        [SerializeField] private YesNoPopup m_yesNoPopupPrefab;
        [SerializeField] private YesNoPopup m_loginConfirmPopupPrefab;
        [SerializeField] private LoadingPopup m_loadPopupPrefab;
        [SerializeField] private DialogPopup m_dialogPopupPrefab;
        [SerializeField] private Popup m_socialNetworkSelectPopupPrefab;
        [SerializeField] private ModuleInfoPopup m_moduleInfoPopupPrefab;
        [SerializeField] private NotEnoughHardPopup m_notEnoughHardPopupPrefab;
        [SerializeField] private NotEnoughSoftPopup m_notEnoughSoftPopupPrefab;
        [SerializeField] private ShopPopup m_shopPopupPrefab;
        [SerializeField] private HardCurrencyGainPopup m_hardGainPopupPrefab;
        [SerializeField] private DailyRewardPopup m_dailyRewardPopupPrefab;
        [SerializeField] private DailyActivitiesPopup m_dailyActivitiesPopupPrefab;
        [SerializeField] private ChestInfoPopup m_chestInfoPopupPrefab;
        [SerializeField] private Chest2OpenedPopup m_chest2OpenedPopupPrefab;
        [SerializeField] private FreeOfferPopup m_freeOfferPopupPrefab;
        [SerializeField] private PurchasePopup m_purchasePopupPrefab;
        [SerializeField] private ReferredShipPopup m_referredShipPopupPrefab;
        [SerializeField] private SpecialOfferPopup m_specialOfferPopupPrefab;
        [SerializeField] private SpecialOfferListPopup m_specialOfferListPopupPrefab;
        [SerializeField] private StarterPackPopup m_starterPackPopupPrefab;
        [SerializeField] private TradeShipPopup m_tradeShipPopupPrefab;
        [SerializeField] private TryShipPopup m_tryShipPopupPrefab;
        [SerializeField] private BuyTrialShipPopup m_buyTrialShipPopupPrefab;
        [SerializeField] private NeedToRepairPopup m_needToRepairPopupPrefab;
        [SerializeField] private Popup m_pilotsHiredPopupPrefab;
        [SerializeField] private Popup m_campaignGuidePopupBPrefab;
        [SerializeField] private Popup m_campaignGuidePopupCPrefab;

        [Inject] private IInstantiator _instantiator;

        private readonly List<ShownPopup> m_shown = new List<ShownPopup>();
        private readonly List<QueuedPopup> m_queue = new List<QueuedPopup>();
        private QueuedPopup m_currentQueued;
        private LoadingPopup m_loadPopup;
        private ShopPopup m_shopPopup;

        /// <summary>
        /// Raised for each popup shown, unless the caller asked for it not to be reported.
        /// </summary>
        public event Action<IPopup> PopupShown;

        // ---------------- showing ----------------

        /// <summary>
        /// Shows a popup made by the caller. A popup that can't close is left alone by Escape and CloseAllClosable.
        /// </summary>
        public void ShowCustomPopup(Popup popup, bool canClose = true)
        {
            Show(popup, true, canClose, false);
        }

        /// <summary>
        /// Makes a popup from a prefab through the container and shows it.
        /// </summary>
        public T InstantiateCustom<T>(T prefab) where T : Popup
        {
            var popup = Create(prefab);
            Show(popup, true, true, false);
            return popup;
        }

        /// <summary>
        /// Shows the popups one after another, each when the one before it closes; the callback runs after the last.
        /// </summary>
        public void ShowPopupQueue(List<Popup> popups, Action onQueueClosed)
        {
            if (popups.Count == 0)
            {
                onQueueClosed?.Invoke();
                return;
            }

            for (var i = 0; i < popups.Count; i++)
            {
                popups[i].IsQueued = true;
                popups[i].gameObject.SetActive(false);
                m_queue.Add(new QueuedPopup { popup = popups[i], onQueueClosed = i == popups.Count - 1 ? onQueueClosed : null });
            }

            if (m_currentQueued == null)
            {
                ShowNextQueued();
            }
        }

        /// <summary>
        /// Called by a queued popup as it closes: the next one of the queue follows.
        /// </summary>
        public void QueueClose(Popup popup)
        {
            if (m_currentQueued == null || m_currentQueued.popup != popup)
            {
                return;
            }

            var closed = m_currentQueued;
            m_currentQueued = null;
            closed.onQueueClosed?.Invoke();
            ShowNextQueued();
        }

        private void ShowNextQueued()
        {
            while (m_queue.Count > 0)
            {
                var next = m_queue[0];
                m_queue.RemoveAt(0);
                if (next.popup == null)
                {
                    next.onQueueClosed?.Invoke();
                    continue;
                }

                m_currentQueued = next;
                Show(next.popup, true, true, false);
                return;
            }
        }

        private void Update()
        {
            // A queued popup destroyed without closing (a scene change) must not stop the queue.
            if (m_currentQueued != null && m_currentQueued.popup == null)
            {
                QueueClose(m_currentQueued.popup);
            }
        }

        // ---------------- Escape ----------------

        /// <summary>
        /// Escape goes to the top popup: the loading popup first, else the last one shown. True when a popup took it;
        /// a top popup that can't close keeps Escape from the screens below.
        /// </summary>
        public bool OnEscapeButton()
        {
            if (m_loadPopup != null && m_loadPopup.gameObject.activeSelf)
            {
                m_loadPopup.OnEscapePressed();
                return true;
            }

            var top = TopPopup();
            if (top == null)
            {
                return false;
            }

            if (top.canClose)
            {
                top.popup.OnEscapePressed();
            }

            return true;
        }

        public void CloseAllClosable()
        {
            Prune();
            foreach (var shown in m_shown.ToArray())
            {
                if (shown.canClose && shown.popup != null)
                {
                    shown.popup.Close();
                }
            }
        }

        // ---------------- loading ----------------

        public void ShowLoadPopup()
        {
            Prune();
            foreach (var shown in m_shown.ToArray())
            {
                if (shown.destroyWithProgressBar && shown.popup != null)
                {
                    shown.popup.Close();
                }
            }

            if (m_loadPopup == null)
            {
                m_loadPopup = Create(m_loadPopupPrefab);
            }

            m_loadPopup.transform.SetAsLastSibling();
            m_loadPopup.gameObject.SetActive(true);
        }

        public void HideLoadPopup()
        {
            if (m_loadPopup != null)
            {
                m_loadPopup.gameObject.SetActive(false);
            }
        }

        // ---------------- generic popups ----------------

        public void ShowOkPopup(string title, string message, string buttonText, Action callback = null)
        {
            ShowGenericPopup(m_okPopupPrefab, title, message, buttonText, callback);
        }

        /// <summary>
        /// A message box that types its text out and closes on a click anywhere, so it shows no button text.
        /// </summary>
        public void ShowWarningPopup(string title, string message, string buttonText)
        {
            var popup = Create(m_warningPopupPrefab);
            Show(popup, true, true, false);
            popup.Show(Localize(message), Localize(title));
        }

        private void ShowGenericPopup(GenericPopup prefab, string title, string message, string buttonText, Action callback)
        {
            var popup = Create(prefab);
            popup.title = Localize(title);
            popup.message = Localize(message);
            popup.buttonText = Localize(buttonText);
            popup.callback = callback;
            Show(popup, true, true, false);
        }

        /// <summary>
        /// A popup not reported is not announced through PopupShown; one destroyed with the progress bar closes as soon
        /// as the loading popup shows.
        /// </summary>
        public void ShowYesNoPopup(string title, string message, string yesText, string noText, Action yesCallback, Action noCallback,
            bool isReported = true, bool canClose = true, bool destroyWithProgressBar = false)
        {
            var popup = Create(m_yesNoPopupPrefab);
            FillYesNo(popup, Localize(title), Localize(message), yesText, noText, yesCallback, noCallback);
            Show(popup, isReported, canClose, destroyWithProgressBar);
        }

        /// <summary>
        /// Asks whether to log in with the given account, naming its nickname and level.
        /// </summary>
        public void ShowLoginConfirmPopup(Server.PlayerInfo playerInfo, Action yesCallback, Action noCallback,
            bool isReported = true, bool canClose = true, bool destroyWithProgressBar = false)
        {
            var popup = Create(m_loginConfirmPopupPrefab);
            var message = Localize("%LOGIN_CONFIRM_MESSAGE%", playerInfo.Nickname, playerInfo.Level);
            FillYesNo(popup, Localize("%LOGIN_CONFIRM_TITLE%"), message, "%YES%", "%NO%", yesCallback, noCallback);
            Show(popup, isReported, canClose, destroyWithProgressBar);
        }

        private void FillYesNo(YesNoPopup popup, string title, string message, string yesText, string noText, Action yesCallback, Action noCallback)
        {
            popup.title = title;
            popup.message = message;
            popup.okButtonText = Localize(yesText);
            popup.noButtonText = Localize(noText);
            popup.yesCallback = yesCallback;
            popup.noCallback = noCallback;
            // Escape answers no, so the caller hears of it.
            popup.SetNoButtonLogicOnCloseInputCode(true);
        }

        /// <summary>
        /// Shows the phrases one after another in one dialog popup: a click on it moves to the next, and closes it after
        /// the last.
        /// </summary>
        public void ShowDialogs(List<Campaign.Settings.PhraseSettings> phrases)
        {
            if (phrases == null || phrases.Count == 0)
            {
                return;
            }

            var dialog = Create(m_dialogPopupPrefab);
            var index = 0;
            dialog.Clicked += popup =>
            {
                index++;
                if (index < phrases.Count)
                {
                    popup.Show(phrases[index].TextId, phrases[index].PortraitImageId, true);
                }
                else
                {
                    popup.Close();
                }
            };
            Show(dialog, true, true, false);
            dialog.Show(phrases[0].TextId, phrases[0].PortraitImageId);
        }

        public void ShowSocialNetworkSelectPopup()
        {
            ShowNew(m_socialNetworkSelectPopupPrefab);
        }

        // ---------------- shop and currencies ----------------

        public void ShowModuleInfo(Module module)
        {
            var popup = Create(m_moduleInfoPopupPrefab);
            popup.SetInfo(module);
            Show(popup, true, true, false);
        }

        public void ShowNotEnoughHard()
        {
            ShowNew(m_notEnoughHardPopupPrefab);
        }

        /// <summary>
        /// Offers to spend the whole soft balance and pay the rest in hard currency; yes runs the callback.
        /// </summary>
        public void ShowNotEnoughSoft(int softCurrency, int hardCost, Action yesCallback)
        {
            var popup = Create(m_notEnoughSoftPopupPrefab);
            var message = Localize("%NOT_ENOUGH_SOFT_MESSAGE%", softCurrency, hardCost);
            FillYesNo(popup, Localize("%NOT_ENOUGH_SOFT_TITLE%"), message, "%YES%", "%NO%", yesCallback, null);
            Show(popup, true, true, false);
        }

        /// <summary>
        /// Opens the shop unless it is open already.
        /// </summary>
        public void ShowShop()
        {
            if (m_shopPopup != null)
            {
                return;
            }

            m_shopPopup = ShowNew(m_shopPopupPrefab);
        }

        /// <summary>
        /// Called by the shop as it closes, so that it can open again.
        /// </summary>
        public void ShopClosed()
        {
            m_shopPopup = null;
        }

        public void ShowHardGainPopup(int amount, Sprite icon)
        {
            var popup = Create(m_hardGainPopupPrefab);
            popup.amount = amount;
            popup.icon = icon;
            Show(popup, true, true, false);
        }

        public void ShowDailyRewardPopup(int hardCount, int softCount)
        {
            var popup = Create(m_dailyRewardPopupPrefab);
            popup.hardCount = hardCount;
            popup.softCount = softCount;
            Show(popup, true, true, false);
        }

        public void ShowDailyActivitiesPopup()
        {
            ShowNew(m_dailyActivitiesPopupPrefab);
        }

        // ---------------- offers and chests ----------------

        public void ShowChestInfoPopup(Data.SpecialOffer.ChestSettings chestSettings)
        {
            var popup = Create(m_chestInfoPopupPrefab);
            popup.SetChestSettings(chestSettings);
            Show(popup, true, true, false);
        }

        public void ShowChest2OpenedPopup(ChestData chestData)
        {
            var popup = Create(m_chest2OpenedPopupPrefab);
            popup.SetChestData(chestData);
            Show(popup, true, true, false);
        }

        /// <summary>
        /// Nothing to show without an offer.
        /// </summary>
        public void ShowFreeOfferPopup(FreeOfferSettings freeOfferSettings)
        {
            if (freeOfferSettings == null)
            {
                return;
            }

            var popup = Create(m_freeOfferPopupPrefab);
            popup.SetFreeOfferSettings(freeOfferSettings);
            Show(popup, true, true, false);
        }

        public void ShowPurchasePopup(PurchaseSettings purchaseSettings)
        {
            var popup = Create(m_purchasePopupPrefab);
            popup.SetPurchaseSettings(purchaseSettings);
            Show(popup, true, true, false);
        }

        public void ShowReferredShipPopup(PurchaseSettings purchaseSettings)
        {
            var popup = Create(m_referredShipPopupPrefab);
            popup.SetPurchaseSettings(purchaseSettings);
            Show(popup, true, true, false);
        }

        public void ShowSpecialOfferPopup(SpecialOffer specialOffer)
        {
            var popup = Create(m_specialOfferPopupPrefab);
            popup.SetSpecialOffer(specialOffer);
            Show(popup, true, true, false);
        }

        public void ShowSpecialOfferListPopup()
        {
            ShowNew(m_specialOfferListPopupPrefab);
        }

        public void ShowStarterPackPopup(StarterPackSettings starterPackSettings, Action yesCallback, Action noCallback)
        {
            var popup = Create(m_starterPackPopupPrefab);
            popup.SetStarterPackSettings(starterPackSettings);
            popup.yesCallback = yesCallback;
            popup.noCallback = noCallback;
            Show(popup, true, true, false);
        }

        // ---------------- ships ----------------

        public void ShowTradeShipPopup(float hardReward)
        {
            var popup = Create(m_tradeShipPopupPrefab);
            popup.rewardAmount = hardReward;
            Show(popup, true, true, false);
        }

        public void ShowTryShipPopup(string trialId)
        {
            var popup = Create(m_tryShipPopupPrefab);
            popup.SetTrialSettings(trialId);
            Show(popup, true, true, false);
        }

        public void ShowBuyTrialShipPopup(string trialId, bool buyOrCancelTrial)
        {
            var popup = Create(m_buyTrialShipPopupPrefab);
            popup.SetTrialSettings(trialId, buyOrCancelTrial);
            Show(popup, true, true, false);
        }

        public void ShowNeedToRepairPopup()
        {
            ShowNew(m_needToRepairPopupPrefab);
        }

        // ---------------- campaign ----------------

        public void ShowPilotsHiredPopup()
        {
            ShowNew(m_pilotsHiredPopupPrefab);
        }

        public void ShowCampaignGuidePopupB()
        {
            ShowNew(m_campaignGuidePopupBPrefab);
        }

        public void ShowCampaignGuidePopupC()
        {
            ShowNew(m_campaignGuidePopupCPrefab);
        }

        // ---------------- helpers ----------------

        private T ShowNew<T>(T prefab) where T : Popup
        {
            var popup = Create(prefab);
            Show(popup, true, true, false);
            return popup;
        }

        /// <summary>
        /// A copy of the prefab on the popup canvas, injected before its Awake.
        /// </summary>
        private T Create<T>(T prefab) where T : Popup
        {
            var go = _instantiator != null
                ? _instantiator.InstantiatePrefab(prefab, m_canvas.transform)
                : Instantiate(prefab.gameObject, m_canvas.transform);
            return go.GetComponent<T>();
        }

        private void Show(Popup popup, bool isReported, bool canClose, bool destroyWithProgressBar)
        {
            Prune();
            popup.transform.SetParent(m_canvas.transform, false);
            popup.transform.SetAsLastSibling();
            if (m_loadPopup != null)
            {
                m_loadPopup.transform.SetAsLastSibling();
            }

            popup.gameObject.SetActive(true);
            m_shown.Add(new ShownPopup { popup = popup, canClose = canClose, destroyWithProgressBar = destroyWithProgressBar });

            if (isReported)
            {
                PopupShown?.Invoke(popup);
            }
        }

        private ShownPopup TopPopup()
        {
            Prune();
            for (var i = m_shown.Count - 1; i >= 0; i--)
            {
                if (m_shown[i].popup.gameObject.activeInHierarchy)
                {
                    return m_shown[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Forgets the popups destroyed since.
        /// </summary>
        private void Prune()
        {
            m_shown.RemoveAll(s => s.popup == null);
        }

        private static string Localize(string text, params object[] args)
        {
            return Localizer.Instance.Convert(text, args);
        }
    }
}
