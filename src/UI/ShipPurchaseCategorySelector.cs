using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// The shop's first page: a button for each ship category that has ships on sale. A button opens the category's
	/// ships in the ship info panel.
	/// </summary>
	public class ShipPurchaseCategorySelector : NonPersistentSingleton<ShipPurchaseCategorySelector>
	{
		[SerializeField]
		private Button m_categoryButtonTemplate;
		[SerializeField]
		private Transform m_container;
		[SerializeField]
		private ShipInfoPanel m_shipInfoPanel;

		private readonly List<GameObject> m_buttons = new List<GameObject>();

		private void OnEnable()
		{
			CreateButtons();
		}

		private void CreateButtons()
		{
			foreach (var button in m_buttons)
				Destroy(button);
			m_buttons.Clear();

			var onSale = CustomScriptableObject<BlueprintDatabase>.Instance.VisibleForPurchaseBlueprints.ToList();
			foreach (Blueprint.ShipCategory category in Enum.GetValues(typeof(Blueprint.ShipCategory)))
			{
				if (!onSale.Any(b => b.category == category))
					continue;

				var copy = category;
				var button = Instantiate(m_categoryButtonTemplate, m_container, false);
				button.name = category.ToString();
				var text = button.GetComponentInChildren<Text>(true);
				if (text != null)
					text.text = category.ToString();
				button.onClick.AddListener(() => Select(copy));
				button.gameObject.SetActive(true);
				m_buttons.Add(button.gameObject);
			}
		}

		/// <summary>
		/// Opens the ships of the category; this page hides until the panel closes.
		/// </summary>
		public void Select(Blueprint.ShipCategory category)
		{
			m_shipInfoPanel.Show(category);
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Escape on this page leaves the shop for the yard.
		/// </summary>
		public bool OnEscapeButton()
		{
			if (!isActiveAndEnabled)
				return false;

			NonPersistentSingleton<ShipyardUI>.Instance.ShowYard();
			return true;
		}
	}
}
