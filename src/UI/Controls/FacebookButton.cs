/*
 * Starts the Facebook login through the server manager; on the result it tracks a success when
 * enabled, or shows a failure popup unless the user canceled.
 */
using UI.Popup;

namespace UI.Controls
{
	public class FacebookButton : AbstractSocialLoginButton
	{
		protected override void SocialLogin()
		{
			_serverManager.FacebookLogin();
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
