using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Events;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI
{
	/// <summary>
	/// The shipyard screen. The Yard panel shows the player's slots one at a time along a row of ships (arrows or a
	/// swipe move along it; the slot after the open ones can be bought), with buttons to buy a ship, build it, buy
	/// its modifications, trade it in, and send it to battle. The Buy panel is the shop, the Build panel the module
	/// grid with the module picker, the Mods panel the modifications. The tutorial's rules (FirstTimeFlow's data)
	/// decide which buttons work, and its callbacks hear of bought, built and modified ships and of slot changes.
	/// </summary>
	public class ShipyardUI : NonPersistentSingleton<ShipyardUI>
	{
		[Serializable]
		private class ShipyardUILocales
		{
			public string errorId = "%ERROR%";
			public string noticeId = "%NOTICE%";
			public string notReadyId = "%CM_IF_NOT_READY%";
			public string okId = "%OK%";
			public string slotEmptyId = "%SLOT_EMPTY%";
		}

		[SerializeField]
		private Ship m_shipPrefab;
		[SerializeField]
		private Transform m_shipsRoot;
		/// <summary>
		/// World units between two slots' ships along the row.
		/// </summary>
		[SerializeField]
		private float m_slotSpacing = 40f;
		[SerializeField]
		private ShipyardTabControl m_tabControl;
		[SerializeField]
		private ReplacePopup m_replacePopupPrefab;
		[SerializeField]
		private ShipyardUILocales locales = new ShipyardUILocales();

		[SerializeField]
		private Text m_shipNameText;
		[SerializeField]
		private Button m_previousSlotButton;
		[SerializeField]
		private Button m_nextSlotButton;
		[SerializeField]
		private Button m_buyShipButton;
		[SerializeField]
		private Button m_editShipButton;
		[SerializeField]
		private Button m_modsButton;
		[SerializeField]
		private Button m_battleButton;
		[SerializeField]
		private Button m_practiceButton;
		[SerializeField]
		private Button m_buySlotButton;
		[SerializeField]
		private GameObject m_lockedSlotPanel;

		[SerializeField]
		private Button m_acceptBuildButton;
		[SerializeField]
		private Button m_cancelBuildButton;
		[SerializeField]
		private Button m_undoButton;

		[SerializeField]
		private ShipPurchaseCategorySelector m_categorySelector;
		[SerializeField]
		private ShipInfoPanel m_shipInfoPanel;
		[SerializeField]
		private Button m_buyBackButton;
		[SerializeField]
		private Button m_modsBackButton;

		/// <summary>
		/// Set by the tutorial to keep the player on the slot shown: no swiping along the row.
		/// </summary>
		public bool swipeDisabled;

		private readonly Dictionary<int, Ship> m_ships = new Dictionary<int, Ship>();
		private readonly Dictionary<int, Ship> m_supports = new Dictionary<int, Ship>();
		private int m_currentSlot;
		private bool m_arrowsDisabled;
		/// <summary>
		/// The slot that a purchase waits to show once the ships are loaded again (-1: none).
		/// </summary>
		private int m_slotAfterLoad = -1;
		private Blueprint m_buyBlueprint;

		public int CurrentSlot
		{
			get { return m_currentSlot; }
		}

		public ShipyardTabType CurrentTab
		{
			get { return m_tabControl != null ? m_tabControl.Current : ShipyardTabType.None; }
		}

		private static FirstTimeFlow.FlowData Flow
		{
			get { return BehaviourSingleton<FirstTimeFlow>.Instance.data; }
		}

		private static Shipyard Shipyard
		{
			get { return BehaviourSingleton<Shipyard>.Instance; }
		}

		protected override void Awake()
		{
			base.Awake();
			m_previousSlotButton.onClick.AddListener(PreviousSlot);
			m_nextSlotButton.onClick.AddListener(NextSlot);
			m_buyShipButton.onClick.AddListener(ShowBuy);
			m_editShipButton.onClick.AddListener(ShowBuild);
			m_modsButton.onClick.AddListener(ShowMods);
			m_battleButton.onClick.AddListener(Battle);
			m_practiceButton.onClick.AddListener(Practice);
			m_buySlotButton.onClick.AddListener(BuySlot);
			m_acceptBuildButton.onClick.AddListener(AcceptBuild);
			m_cancelBuildButton.onClick.AddListener(CancelBuild);
			m_undoButton.onClick.AddListener(Undo);
			m_buyBackButton.onClick.AddListener(ShowYard);
			m_modsBackButton.onClick.AddListener(ShowYard);
		}

		/// <summary>
		/// The row of ships (a world object outside the screen's canvas) shows while the shipyard does.
		/// </summary>
		private void OnEnable()
		{
			EventManager.Attach<ShipPurchaseEvent>(OnShipPurchased);
			EventManager.Attach<ShipSellEvent>(OnShipSold);
			if (m_shipsRoot != null)
				m_shipsRoot.gameObject.SetActive(true);
		}

		private void OnDisable()
		{
			EventManager.Detach<ShipPurchaseEvent>(OnShipPurchased);
			EventManager.Detach<ShipSellEvent>(OnShipSold);
			if (m_shipsRoot != null)
				m_shipsRoot.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows the slot the doors were told to open (after a purchase or a practice battle), else the active one.
		/// </summary>
		private void Start()
		{
			var doors = BehaviourSingleton<Doors>.Instance;
			var slot = doors != null ? doors.TryToOpenSlot() : -1;
			if (slot < 0)
				slot = Shipyard.CurrentActiveSlot;

			LoadShips();
			m_tabControl.SwitchTab(ShipyardTabType.Yard);
			ShowSlot(slot);
		}

		#region Slots

		/// <summary>
		/// The ship of an open slot; null for an empty or locked slot.
		/// </summary>
		public Ship GetShip(int slot)
		{
			Ship ship;
			return m_ships.TryGetValue(slot, out ship) ? ship : null;
		}

		public Ship GetCurrentShip()
		{
			return GetShip(m_currentSlot);
		}

		/// <summary>
		/// The support ship of a slot, loaded (and kept hidden) on first use; null when the slot has none.
		/// </summary>
		public Ship GetSupport(int slot)
		{
			Ship support;
			if (m_supports.TryGetValue(slot, out support))
				return support;

			var data = Shipyard.GetSlotData(slot);
			if (data == null || string.IsNullOrEmpty(data.main) || string.IsNullOrEmpty(data.support))
				return null;

			support = Instantiate(m_shipPrefab, m_shipsRoot, false);
			support.name = "Support" + slot;
			support.LoadData(data.support, false);
			support.HideGrid();
			support.gameObject.SetActive(false);
			m_supports[slot] = support;
			return support;
		}

		/// <summary>
		/// The open slots plus the next one, which can be bought while slots are left.
		/// </summary>
		private int ShownSlotCount
		{
			get { return Mathf.Min(Shipyard.SlotsOpen + 1, Shipyard.MaxSlots); }
		}

		/// <summary>
		/// The slot whose place on the row is nearest to the world x.
		/// </summary>
		public int SlotAt(float x)
		{
			var origin = m_shipsRoot != null ? m_shipsRoot.position.x : 0f;
			return Mathf.Clamp(Mathf.RoundToInt((x - origin) / m_slotSpacing), 0, Mathf.Max(0, ShownSlotCount - 1));
		}

		/// <summary>
		/// Makes the slot the current one: the camera goes to it, the buttons follow it, and the game hears of it.
		/// </summary>
		public void ShowSlot(int slot)
		{
			m_currentSlot = Mathf.Clamp(slot, 0, Mathf.Max(0, ShownSlotCount - 1));

			var ship = GetCurrentShip();
			m_shipNameText.text = ship != null ? ship.GetName() : Localizer.Instance.Convert(locales.slotEmptyId);
			var camera = NonPersistentSingleton<BuildCamera>.Instance;
			if (camera != null)
			{
				var size = ship != null ? ship.GridSize : new Vector2(5f, 7f);
				camera.Focus(SlotPosition(m_currentSlot), size);
			}

			UpdateButtons();
			EventManager.Send(new ShipyardSlotActivated(m_currentSlot));
			var onChangeSlot = Flow.OnChangeSlot;
			if (onChangeSlot != null)
				onChangeSlot(m_currentSlot);
		}

		public void NextSlot()
		{
			if (m_currentSlot < ShownSlotCount - 1)
				ShowSlot(m_currentSlot + 1);
		}

		public void PreviousSlot()
		{
			if (m_currentSlot > 0)
				ShowSlot(m_currentSlot - 1);
		}

		/// <summary>
		/// Hides the slot arrows for good (until the screen is made again).
		/// </summary>
		public void DisableSlotArrows()
		{
			m_arrowsDisabled = true;
			UpdateButtons();
		}

		/// <summary>
		/// Called by the shipyard when the ships have been loaded again, just before the screen is made again: a
		/// purchase's slot is handed to the doors, so that the new screen opens on it; otherwise this screen goes
		/// back to the first slot.
		/// </summary>
		public void ResetCurrentShownSlot()
		{
			if (m_slotAfterLoad >= 0)
			{
				BehaviourSingleton<Doors>.Instance.CloseChangeAndOpenSlot("PlayerMenu", m_slotAfterLoad);
				m_slotAfterLoad = -1;
				return;
			}

			LoadShips();
			ShowSlot(0);
		}

		private Vector3 SlotPosition(int slot)
		{
			var origin = m_shipsRoot != null ? m_shipsRoot.position : Vector3.zero;
			return origin + new Vector3(slot * m_slotSpacing, 0f, 0f);
		}

		/// <summary>
		/// Makes a ship for every slot that holds one, as the shipyard's data says.
		/// </summary>
		private void LoadShips()
		{
			foreach (var ship in m_ships.Values.Concat(m_supports.Values))
				if (ship != null)
					Destroy(ship.gameObject);
			m_ships.Clear();
			m_supports.Clear();

			for (var slot = 0; slot < Shipyard.GetNumberOfSlots(); slot++)
				LoadShip(slot);
		}

		private void LoadShip(int slot)
		{
			var data = Shipyard.GetSlotData(slot);
			if (data == null || string.IsNullOrEmpty(data.main))
				return;

			var ship = Instantiate(m_shipPrefab, m_shipsRoot, false);
			ship.name = "Ship" + slot;
			ship.transform.position = SlotPosition(slot);
			ship.Mods = data.mods;
			ship.LoadData(data.main, false);
			ship.IsBeingBuilt = false;
			ship.HideGrid();
			m_ships[slot] = ship;
		}

		#endregion

		#region Panels

		/// <summary>
		/// Back to the yard from another panel, leaving the build or the modifications as they are.
		/// </summary>
		public void ShowYard()
		{
			var from = CurrentTab;
			LeaveShip();
			m_tabControl.SwitchTab(ShipyardTabType.Yard);
			ShowSlot(m_currentSlot);
			if (from != ShipyardTabType.Yard && from != ShipyardTabType.None && Flow.OnEnterYard != null)
				Flow.OnEnterYard();
		}

		/// <summary>
		/// The shop, for the current (open) slot.
		/// </summary>
		public void ShowBuy()
		{
			if (m_currentSlot >= Shipyard.SlotsOpen)
				return;

			LeaveShip();
			m_tabControl.SwitchTab(ShipyardTabType.Buy);
			m_shipInfoPanel.gameObject.SetActive(false);
			m_categorySelector.gameObject.SetActive(true);
			if (Flow.OnEnterBuy != null)
				Flow.OnEnterBuy();
		}

		/// <summary>
		/// The module grid of the current ship, with the module picker.
		/// </summary>
		public void ShowBuild()
		{
			var ship = GetCurrentShip();
			if (ship == null)
				return;

			m_tabControl.SwitchTab(ShipyardTabType.Build);
			var handler = NonPersistentSingleton<ModuleUIHandler>.Instance;
			handler.ship = ship;
			handler.Locked = false;
			ship.IsBeingBuilt = true;
			ship.EndModPreview();
			ship.ShowGrid();
			NonPersistentSingleton<ModulePicker>.Instance.Setup();
			UpdateButtons();
			if (Flow.OnEnterBuild != null)
				Flow.OnEnterBuild();
		}

		/// <summary>
		/// The modifications of the current ship (ModUI shows them when its panel opens).
		/// </summary>
		public void ShowMods()
		{
			var ship = GetCurrentShip();
			if (ship == null || ship.ModCount() == 0)
				return;

			LeaveShip();
			m_tabControl.SwitchTab(ShipyardTabType.Mods);
		}

		/// <summary>
		/// Ends building or looking at the modifications: the ship shows as it is, without its grid.
		/// </summary>
		private void LeaveShip()
		{
			var ship = GetCurrentShip();
			if (ship == null)
				return;

			ship.IsBeingBuilt = false;
			ship.EndModPreview();
			ship.HideGrid(true);
		}

		/// <summary>
		/// Escape leaves the build (dropping its changes), the shop or the modifications for the yard; on the yard it
		/// is not handled here.
		/// </summary>
		public bool OnEscapePressed()
		{
			switch (CurrentTab)
			{
				case ShipyardTabType.Build:
					CancelBuild();
					return true;
				case ShipyardTabType.Buy:
				case ShipyardTabType.Mods:
					ShowYard();
					return true;
				default:
					return false;
			}
		}

		#endregion

		#region Building

		/// <summary>
		/// Keeps the build: the shipyard saves the ship (with whether it is ready to fight) when it changed, and the
		/// tutorial hears the ship is built.
		/// </summary>
		public void AcceptBuild()
		{
			var ship = GetCurrentShip();
			if (ship == null)
				return;

			if (Shipyard.SetSlotMain(ship.GetData(), m_currentSlot))
				Shipyard.SaveSlotOnServer(m_currentSlot, ship.IsBattleReady());
			ship.ClearUndos();

			if (Flow.OnShipBuilt != null)
				Flow.OnShipBuilt();
			ShowYard();
		}

		/// <summary>
		/// Drops the build's changes: the ship is made again as it was saved.
		/// </summary>
		public void CancelBuild()
		{
			if (GetCurrentShip() != null)
			{
				Destroy(GetCurrentShip().gameObject);
				m_ships.Remove(m_currentSlot);
				LoadShip(m_currentSlot);
			}

			ShowYard();
		}

		/// <summary>
		/// Takes back the last change of the build.
		/// </summary>
		public void Undo()
		{
			var ship = GetCurrentShip();
			if (CurrentTab == ShipyardTabType.Build && ship != null)
				ship.Undo();
		}

		/// <summary>
		/// Shows where the module goes on the ship being built, unless a module is being dragged.
		/// </summary>
		public void HighlightModuleSlots(Module module)
		{
			var ship = GetCurrentShip();
			var handler = NonPersistentSingleton<ModuleUIHandler>.Instance;
			if (ship != null && CurrentTab == ShipyardTabType.Build && (handler == null || !handler.IsDraggingModule))
				ship.HighlightCells(module);
		}

		#endregion

		#region Buying and trading

		/// <summary>
		/// Buys the ship type into the current slot, for soft or hard currency (a ship above the player's level only for
		/// hard). A player short of soft is offered to spend it all and pay the rest in hard (topUp); a player who can't
		/// pay gets the not-enough popup; a slot that holds a ship asks first.
		/// </summary>
		public void BuyShip(Blueprint blueprint, bool useHard, bool topUp = false)
		{
			var player = Data.PlayerData.Instance;
			var locked = blueprint.requiredLevel > player.PlayerLevel;
			if (locked && !useHard)
				return;

			var rest = useHard ? blueprint.hardCost
				: Mathf.CeilToInt(blueprint.hardCost * (1 - (float) player.SoftCurrency / blueprint.cost));
			if ((useHard || topUp) && rest > player.HardCurrency)
			{
				BehaviourSingleton<PopupManager>.Instance.ShowNotEnoughHard();
				return;
			}

			if (!useHard && !topUp && blueprint.cost > player.SoftCurrency)
			{
				BehaviourSingleton<PopupManager>.Instance.ShowNotEnoughSoft(player.SoftCurrency, rest,
					() => BuyShip(blueprint, false, true));
				return;
			}

			m_buyBlueprint = blueprint;
			if (GetCurrentShip() != null)
			{
				var popup = Instantiate(m_replacePopupPrefab);
				popup.SetHardUsageAndName(useHard, Localizer.Instance.Convert(blueprint.bpName), locked);
				BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(popup);
				return;
			}

			ActuallyBuyShip(useHard, locked);
		}

		/// <summary>
		/// Sends the purchase of the chosen ship for the current slot; a locked ship is paid in hard currency.
		/// </summary>
		public void ActuallyBuyShip(bool useHard, bool locked)
		{
			if (m_buyBlueprint == null)
				return;

			BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
			BehaviourSingleton<ServerManager>.Instance.BuyShip(m_buyBlueprint.name, m_currentSlot, useHard || locked);
		}

		public void ActuallyBuyLocked()
		{
			ActuallyBuyShip(true, true);
		}

		/// <summary>
		/// The server's answer to a purchase or a sale: the load popup closes; a failure shows its reason, a success sets
		/// the new currency values. Returns whether it succeeded.
		/// </summary>
		private bool ApplyPurchase(PurchaseEvent e)
		{
			BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
			if (!e.Success)
			{
				BehaviourSingleton<PopupManager>.Instance.ShowOkPopup(locales.errorId, e.FailureReason, locales.okId, null);
				return false;
			}

			var player = Data.PlayerData.Instance;
			player.HardCurrency = e.NewHardValue;
			player.SoftCurrency = e.NewSoftValue;
			return true;
		}

		/// <summary>
		/// A bought ship: the new currency values, the tutorial's callback, then the ships are loaded again and the
		/// screen comes back on the slot.
		/// </summary>
		private void OnShipPurchased(ShipPurchaseEvent e)
		{
			if (!ApplyPurchase(e))
				return;

			if (Flow.OnShipBought != null)
				Flow.OnShipBought();

			m_slotAfterLoad = m_currentSlot;
			BehaviourSingleton<ServerManager>.Instance.LoadShips();
		}

		/// <summary>
		/// Buys the next slot; the screen comes back on it once the ships are loaded again.
		/// </summary>
		public void BuySlot()
		{
			if (Shipyard.AllSlotsOpen)
				return;

			m_slotAfterLoad = Shipyard.SlotsOpen;
			BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
			BehaviourSingleton<ServerManager>.Instance.BuySlot();
		}

		/// <summary>
		/// Trades the current ship in for its hard reward.
		/// </summary>
		public void TradeShip()
		{
			if (GetCurrentShip() == null)
				return;

			BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
			BehaviourSingleton<ServerManager>.Instance.TradeShip(m_currentSlot);
		}

		private void OnShipSold(ShipSellEvent e)
		{
			if (!ApplyPurchase(e))
				return;

			var ship = GetCurrentShip();
			if (ship != null)
				Destroy(ship.gameObject);
			m_ships.Remove(m_currentSlot);
			Shipyard.ClearSlot(m_currentSlot);
			ShowSlot(m_currentSlot);
		}

		#endregion

		#region Battle and repair

		/// <summary>
		/// Sends the current ship to battle, once it is repaired and ready to fight.
		/// </summary>
		public void Battle()
		{
			if (CanFight())
				BehaviourSingleton<BattleManager>.Instance.GoToBattle(m_currentSlot);
		}

		/// <summary>
		/// A practice battle (no reward) for the current ship.
		/// </summary>
		public void Practice()
		{
			if (CanFight())
				BehaviourSingleton<BattleManager>.Instance.GoToBattle(m_currentSlot, true);
		}

		private bool CanFight()
		{
			var ship = GetCurrentShip();
			if (ship == null)
				return false;

			if (Shipyard.GetTimeToRepair(m_currentSlot) > 0)
			{
				BehaviourSingleton<PopupManager>.Instance.ShowNeedToRepairPopup();
				return false;
			}

			if (!ship.IsBattleReady())
			{
				BehaviourSingleton<PopupManager>.Instance.ShowOkPopup(locales.noticeId, locales.notReadyId, locales.okId, null);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Repairs the current ship at once for hard currency.
		/// </summary>
		public void RepairShip()
		{
			Shipyard.RepairCurrentShip();
		}

		/// <summary>
		/// Repairs the current ship at once without a price: with a chest's free repair (useChest), or after a video.
		/// </summary>
		public void RepairShipWithoutPrice(bool useChest = false)
		{
			Shipyard.RepairShipWithoutPrice(useChest);
		}

		#endregion

		/// <summary>
		/// The buttons follow the slot shown and the tutorial's rules.
		/// </summary>
		private void Update()
		{
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			if (Shipyard == null || BehaviourSingleton<FirstTimeFlow>.Instance == null)
				return;

			var flow = Flow;
			var ship = GetCurrentShip();
			var open = m_currentSlot < Shipyard.SlotsOpen;

			m_previousSlotButton.gameObject.SetActive(!m_arrowsDisabled && m_currentSlot > 0);
			m_nextSlotButton.gameObject.SetActive(!m_arrowsDisabled && m_currentSlot < ShownSlotCount - 1);
			m_lockedSlotPanel.SetActive(!open);

			m_buyShipButton.gameObject.SetActive(open);
			m_buyShipButton.interactable = flow.isBuyButtonInteractable
			                               && (flow.canBuySlots == null || flow.canBuySlots.Contains(m_currentSlot));
			m_buySlotButton.gameObject.SetActive(!open && flow.isBuySlotButtonsActive);

			m_editShipButton.gameObject.SetActive(ship != null);
			m_editShipButton.interactable = flow.isBuildButtonInteractable;
			m_modsButton.gameObject.SetActive(ship != null && ship.ModCount() > 0);
			m_modsButton.interactable = flow.isBuildButtonInteractable;
			m_battleButton.gameObject.SetActive(ship != null);
			m_battleButton.interactable = flow.isBattleButtonInteractable;
			m_practiceButton.gameObject.SetActive(ship != null && flow.isPracticeButtonVisible);
			m_practiceButton.interactable = flow.isBattleButtonInteractable;

			// The tutorial hides the accept button until the ship is as it wants it; it then locks the grid.
			var handler = NonPersistentSingleton<ModuleUIHandler>.Instance;
			m_acceptBuildButton.gameObject.SetActive(!flow.hideBuildAccept || handler != null && handler.Locked);
		}
	}
}
