using System.Collections.Generic;
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI
{
	/// <summary>
	/// The shop's ship page: the ships of one category on sale, one at a time (cheapest level first), with their
	/// level and prices. A ship above the player's level can only be bought for hard currency.
	/// </summary>
	public class ShipInfoPanel : NonPersistentSingleton<ShipInfoPanel>
	{
		[SerializeField]
		private Text m_nameText;
		[SerializeField]
		private Text m_levelText;
		[SerializeField]
		private Text m_softPriceText;
		[SerializeField]
		private Text m_hardPriceText;
		[SerializeField]
		private Image m_shipImage;
		[SerializeField]
		private Button m_buyButton;
		[SerializeField]
		private Button m_buyHardButton;
		[SerializeField]
		private Button m_previousButton;
		[SerializeField]
		private Button m_nextButton;
		[SerializeField]
		private ShipPurchaseCategorySelector m_categorySelector;

		private List<Blueprint> m_blueprints = new List<Blueprint>();
		private int m_index;

		protected override void Awake()
		{
			base.Awake();
			m_buyButton.onClick.AddListener(Buy);
			m_buyHardButton.onClick.AddListener(BuyHard);
			m_previousButton.onClick.AddListener(() => ShowShip(m_index - 1));
			m_nextButton.onClick.AddListener(() => ShowShip(m_index + 1));
		}

		/// <summary>
		/// The ship shown now; null when the category has none.
		/// </summary>
		public Blueprint Current
		{
			get { return m_index >= 0 && m_index < m_blueprints.Count ? m_blueprints[m_index] : null; }
		}

		public void Show(Blueprint.ShipCategory category)
		{
			m_blueprints = CustomScriptableObject<BlueprintDatabase>.Instance.VisibleForPurchaseBlueprints
				.Where(b => b.category == category)
				.OrderBy(b => b.requiredLevel)
				.ToList();
			gameObject.SetActive(true);
			ShowShip(0);
		}

		private void ShowShip(int index)
		{
			m_index = Mathf.Clamp(index, 0, Mathf.Max(0, m_blueprints.Count - 1));
			var blueprint = Current;
			m_previousButton.gameObject.SetActive(m_index > 0);
			m_nextButton.gameObject.SetActive(m_index < m_blueprints.Count - 1);
			if (blueprint == null)
			{
				m_buyButton.interactable = false;
				m_buyHardButton.interactable = false;
				return;
			}

			var unlocked = blueprint.requiredLevel <= Data.PlayerData.Instance.PlayerLevel;
			m_nameText.text = Localizer.Instance.Convert(blueprint.bpName);
			m_levelText.text = Localizer.Instance.Convert("%REQUIRE_LEVEL%") + " " + blueprint.requiredLevel;
			m_softPriceText.text = Utils.StringUtil.DotFormat(blueprint.cost);
			m_hardPriceText.text = Utils.StringUtil.DotFormat(blueprint.hardCost);
			ShipSpriteCache.Load("ShipGraphics/" + blueprint.name, null, m_shipImage);
			m_buyButton.interactable = unlocked;
			m_buyHardButton.interactable = blueprint.hardCost > 0;
		}

		public void Buy()
		{
			if (Current != null)
				NonPersistentSingleton<ShipyardUI>.Instance.BuyShip(Current, false);
		}

		public void BuyHard()
		{
			if (Current != null)
				NonPersistentSingleton<ShipyardUI>.Instance.BuyShip(Current, true);
		}

		/// <summary>
		/// Escape on this page goes back to the categories.
		/// </summary>
		public bool OnEscapeButton()
		{
			if (!isActiveAndEnabled)
				return false;

			gameObject.SetActive(false);
			m_categorySelector.gameObject.SetActive(true);
			return true;
		}
	}
}
