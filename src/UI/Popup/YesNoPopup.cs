/*
 * Two-button popup: setters fill the title, message and button labels, and each button runs its
 * optional callback, then the subclass hook, then closes. A serialized switch lets the
 * close-window input act as the No button instead of the plain close.
 */
using System;
using UI.Controls;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class YesNoPopup : Popup
	{

		[SerializeField]
		private bool _noButtonLogicOnCloseInputCode;
		
		[SerializeField]
		private Text m_titleText;

		[SerializeField]
		private Text m_messageText;

		[SerializeField]
		private Text m_okButtonText;

		[SerializeField]
		private Text m_noButtonText;

		private Action m_yesCallback = null;
		private Action m_noCallback = null;

		/// <summary>
		/// Returns this so the call can be chained on a popup reference.
		/// </summary>
		public YesNoPopup SetNoButtonLogicOnCloseInputCode(bool enabledNoButtonLogic)
		{
			_noButtonLogicOnCloseInputCode = enabledNoButtonLogic;
			return this;
		}

		public string title
		{
			set
			{
				m_titleText.text = value;
			}
		}

		public string message
		{
			set
			{
				m_messageText.text = value;
			}
		}
		public string okButtonText
		{
			set
			{
				m_okButtonText.text = value;
			}
		}
		public string noButtonText
		{
			set
			{
				m_noButtonText.text = value;
			}
		}

		public Action yesCallback
		{
			get { return m_yesCallback; }
			set { m_yesCallback = value; }
		}

		public Action noCallback
		{
			get { return m_noCallback; }
			set { m_noCallback = value; }
		}

		public void OnYesButton()
		{
			if (m_yesCallback != null)
			{
				m_yesCallback();
			}

			// Subclasses act here; the caller's callback has already run and Close follows.
			OnYesButtonClick();

			Close();
		}

		public void OnNoButton()
		{
			if (m_noCallback != null)
			{
				m_noCallback();
			}

			OnNoButtonClick();

			Close();
		}

		protected override void OnCloseWindowCodeInput()
		{
			if (_noButtonLogicOnCloseInputCode)
			{
				// Runs the No callback and hook as well as closing.
				OnNoButton();
			}
			else
			{
				base.OnCloseWindowCodeInput();
			}
		}

		protected virtual void OnYesButtonClick()
		{
		}

		protected virtual void OnNoButtonClick()
		{
		}
	}
}
