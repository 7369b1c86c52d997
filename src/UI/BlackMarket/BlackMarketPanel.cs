/*
 * Lists black-market modules the player has not unlocked, lowest required level first, in a pool
 * of item panels. The list is rebuilt on Start and again whenever any panel reports an unlock.
 * Panels are reused by position and created only when the list outgrows the pool, so leftover
 * panels from a longer earlier list stay hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace UI.BlackMarket {
	public class BlackMarketPanel : MonoBehaviour {
		[SerializeField]
		private ItemPanel _itemPanelPrefab;
		[SerializeField]
		private Transform _itemsList;

		private readonly List<ItemPanel> _itemPanels = new List<ItemPanel>();

		[SerializeField] private int _itemsForHardBuy = 2;

		[Inject]
		private IInstantiator _instantiator;

		public void Quit() {
			Doors.Instance.CloseAndChangeScene("PlayerMenu", null);
		}

		private void Start() {
			Refresh();
		}

		private void OnEnable() {
			TrackerManager.Instance.SendEvent(TrackEventName.TE_EnterBlackMarket);
		}

		[Inject] 
		private PlayerData _playerData;

		private void Refresh() {
			var unlockedList = _playerData.TechUnlocks;
			if (FirstTimeFlow.Instance.fakeStatistics)
			{
				unlockedList = FirstTimeFlow.Instance.fakeTechs;
			}
			var availableList = CustomScriptableObject<ModuleDatabase>.Instance.values
				.Where(x=> x.Visible == VisibilityType.BlackMarket && !unlockedList.Contains(x.name))
				.OrderBy(x => x.requiredPlayerLevel).ToList();
			// The highest-level module the player already qualifies for; null when every listed
			// module needs a higher level.
			var firstUnlocked = availableList.LastOrDefault(x=>x.requiredPlayerLevel <= _playerData.PlayerLevel);
			var totalCount = 0;
			var visibleLocked = firstUnlocked == null;
			_itemPanels.ForEach(x=>x.gameObject.SetActive(false));
			for (var i = 0; i < availableList.Count(); i++) {
				var module = availableList[i];
				ItemPanel itemPanel;
				if (i < _itemPanels.Count) {
					itemPanel = _itemPanels[i];
				}
				else {
					itemPanel = CreateNewItem();
					_itemPanels.Add(itemPanel);
				}

				// Only the first _itemsForHardBuy modules after firstUnlocked are flagged, or the
				// first ones from the start when it is null. E.g. levels 1,3,5,7,9 at player level
				// 4 flags the 5 and 7 entries with the default of 2.
				var isHardPure = visibleLocked && totalCount < _itemsForHardBuy;
				itemPanel.Configure(module, isHardPure);
				if (visibleLocked) totalCount ++;
				if (module == firstUnlocked) {
					visibleLocked = true;
				}
				itemPanel.gameObject.SetActive(true);
			}
		}

		private ItemPanel CreateNewItem() {
			var item = _instantiator.InstantiatePrefabForComponent<ItemPanel>(_itemPanelPrefab);
			item.transform.SetParent(_itemsList, false);
			item.ModuleUnlocked += OnModuleUnlocked;
			return item;
		}

		private void OnModuleUnlocked() {
			Refresh();
		}
	}
}
