/*
 * One row of the in-game test list. Awake caches the child Text and Button and the row's own
 * RectTransform, which Setup then uses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IntegrationTests
{
	public class InGameTestLine : MonoBehaviour
	{
		private Text _text;
		private Button _button;
		private RectTransform _transform;

		private void Awake()
		{
			_text = GetComponentInChildren<Text>();
			_button = GetComponentInChildren<Button>();
			_transform = GetComponent<RectTransform>();
		}

		public void Setup(RectTransform parent, string testName, Action onClick)
		{
			_transform.SetParent(parent);
			_text.text = testName;
			// Clearing old listeners first means a reused row runs only the newest callback.
			_button.onClick.RemoveAllListeners();
			_button.onClick.AddListener(() => onClick());
		}
	}
}
