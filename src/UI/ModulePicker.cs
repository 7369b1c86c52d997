/*
 * Builds the picker's root category each time Setup runs by replacing any earlier instance with a
 * fresh copy of the serialized prefab. The copy takes every module category and is sized to fill
 * this panel.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
	public class ModulePicker : NonPersistentSingleton<ModulePicker>
	{
		public ModuleCategory moduleCategoryPrefab
		{
			get
			{
				return m_moduleCategoryPrefab;
			}
		}

		private void Start()
		{
		}

		public void Setup()
		{
			if (m_category != null)
			{
				Destroy(m_category.gameObject);
			}
			m_category = Instantiate(m_moduleCategoryPrefab);
			m_category.moduleMask = ModuleCategories.All;
			m_category.transform.SetParent(transform);
			m_category.isRoot = true;
			RectTransform categoryTransform = m_category.transform as RectTransform;
			// With both anchors at the centre, offsets of half the panel's size make the child
			// exactly match it; a 400x300 panel gives (-200,-150) to (200,150).
			categoryTransform.anchorMin = new Vector2(0.5f, 0.5f);
			categoryTransform.anchorMax = new Vector2(0.5f, 0.5f);
			RectTransform panelTransform = transform as RectTransform;
			categoryTransform.offsetMin = new Vector2(-panelTransform.rect.width / 2f, -panelTransform.rect.height / 2f);
			categoryTransform.offsetMax = new Vector2(panelTransform.rect.width / 2f, panelTransform.rect.height / 2f);
			// SetParent keeps world position by default, which can change local scale, so the
			// scale is reset here.
			categoryTransform.localScale = new Vector3(1f, 1f, 1f);
		}

		[SerializeField]
		private ModuleCategory m_moduleCategoryPrefab;

		private float m_height;

		private ModuleCategory m_category;
	}
}
