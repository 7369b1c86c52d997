/*
 * Loading popup whose cancel button appears only if a cancel action was set before it was enabled.
 * Disabling clears the action, so each showing must set it again. Escape acts like the cancel
 * button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class LoadingPopup : Popup 
	{
		public Action OnCancel { private get; set; }

		[SerializeField]
		private Button _cancelButton;

		private void Awake()
		{
			_cancelButton.onClick.AddListener(OnCancelClick);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			_cancelButton.gameObject.SetActive(OnCancel != null);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			OnCancel = null;
		}

		private void OnCancelClick()
		{
			if (OnCancel != null)
			{
				OnCancel.Invoke();
			}
		}

		public override void OnEscapePressed()
		{
			OnCancelClick();
		}
	}
}
