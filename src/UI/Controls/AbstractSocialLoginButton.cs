/*
 * Base for a social login button: a click asks for confirmation, Yes shows a loading popup and
 * starts the subclass's platform login, and the shared SocialLoginEvent ends the wait on every
 * such button.
 */
using Services;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Controls
{
	[RequireComponent(typeof(Button))]
	public abstract class AbstractSocialLoginButton : MonoBehaviour
	{

		[SerializeField]
		private Popup.Popup _popup;
		
		[SerializeField]
		protected bool _trackEvent;

		[Inject]
		protected ServerManager _serverManager;

		[Inject]
		private Localizer _localizer;

		[Inject]
		protected PopupManager _popupManager;

		private Button _thisButton;
		private bool _loggingIn;

		private void Awake()
		{
			_thisButton = GetComponent<Button>();
			_thisButton.onClick.AddListener(OnClick);
			EventManager.Attach<SocialLoginEvent>(OnLogin);
		}

		private void OnDestroy()
		{
			EventManager.Detach<SocialLoginEvent>(OnLogin);
		}

		private void OnClick()
		{
			// Ignores clicks while this button or the server manager already has a login running.
			if (_loggingIn || _serverManager.LoginGoingOn)
			{
				return;
			}

			_popupManager.ShowYesNoPopup("", "%SOCIAL_LOGIN_TIP%", "%OK%", "%CANCEL%", YesCallback, NoCallback);
		}

		private void NoCallback()
		{
			_popup.Close();
		}

		private void YesCallback()
		{
			_popupManager.ShowLoadPopup();
			// Marks this instance as the one that started the login, which OnLogin checks.
			_loggingIn = true;
			SocialLogin();
		}

		private void OnLogin(SocialLoginEvent e)
		{
			// Read before clearing, because every instance receiving the event resets the flag,
			// hides the load popup and closes its popup.
			var started = _loggingIn;
			_loggingIn = false;
			_popupManager.HideLoadPopup();
			// Only the button that started the login reports its result (else each shows the failure).
			if (started)
			{
				OnLoginCompleted(e);
			}
			_popup.Close();
		}

		protected abstract void SocialLogin();

		protected abstract void OnLoginCompleted(SocialLoginEvent e);
	}
}
