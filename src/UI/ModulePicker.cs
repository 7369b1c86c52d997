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
				return this.m_moduleCategoryPrefab;
			}
		}

		private void Start()
		{
		}

		public void Setup()
		{
			if (this.m_category != null)
			{
				// Destroy is deferred to the end of the frame.
				UnityEngine.Object.Destroy(this.m_category.gameObject);
			}
			this.m_category = UnityEngine.Object.Instantiate<ModuleCategory>(this.m_moduleCategoryPrefab);
			this.m_category.moduleMask = ModuleCategories.All;
			this.m_category.transform.SetParent(base.transform);
			this.m_category.isRoot = true;
			RectTransform rectTransform = this.m_category.transform as RectTransform;
			rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
			rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
			RectTransform rectTransform2 = base.transform as RectTransform;
			// With centre anchors, half the panel's size each way fills it; an 800x600 panel gives
			// offsets (-400,-300) and (400,300).
			rectTransform.offsetMin = new Vector2(-rectTransform2.rect.width / 2f, -rectTransform2.rect.height / 2f);
			rectTransform.offsetMax = new Vector2(rectTransform2.rect.width / 2f, rectTransform2.rect.height / 2f);
			// SetParent kept the world transform, which can leave a non-unit local scale.
			rectTransform.localScale = new Vector3(1f, 1f, 1f);
		}

		[SerializeField]
		private ModuleCategory m_moduleCategoryPrefab;

		private float m_height;

		private ModuleCategory m_category;
	}
}
