/*
 * Starts the VK login through the server manager; on the result it records a tracked success when
 * enabled, or shows a failure popup unless the user canceled.
 */
using UI.Popup;
using Utils.Localization;
using Zenject;

namespace UI.Controls
{
	public class VkButton : AbstractSocialLoginButton
	{
		protected override void SocialLogin()
		{
			_serverManager.VkLogin();
		}

		protected override void OnLoginCompleted(SocialLoginEvent e)
		{
			if (e.Success)
			{
				if (_trackEvent)
				{
					BehaviourSingleton<AnalyticsManager>.Instance.TrackFacebookLogin("LandingScreen");
				}
			}
			else
			{
				if (!e.Canceled)
				{
					_popupManager.ShowOkPopup("%LOGIN_FAILED%", "%LOGIN_FAILED_MESSAGE%", "%OK%");
				}
			}
		}
	}
}
