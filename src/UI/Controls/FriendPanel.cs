/*
 * One row of a VK friend list: SetFriendData fills the name and re-enables the invite button, and
 * a click sends an app invite request whose callback either shows an error or marks the friend as
 * invited.
 */
using com.playGenesis.VkUnityPlugin;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Controls
{
	public class FriendPanel : MonoBehaviour
	{

		[SerializeField]
		private Button _inviteButton;

		[SerializeField]
		private Text _buttonText;

		[SerializeField]
		private Text _name;

		[Inject]
		private ServerManager _serverManager;

		[Inject]
		private VkApi _vkApi;

		[Inject]
		private PopupManager _popupManager;

		[Inject]
		private Localizer _localizer;

		private InviteFriendsPopup.FriendVKData _friendVkData;

		/// <summary>
		/// Must run before the button is clicked, since OnClick reads the stored friend's Id.
		/// </summary>
		public void SetFriendData(InviteFriendsPopup.FriendVKData friendVkData)
		{
			_friendVkData = friendVkData;

			_name.text = friendVkData.FirstName + " " + friendVkData.LastName;

			_buttonText.text = _localizer.Convert("%INVITE_FRIEND%");

			_inviteButton.interactable = true;
		}

		private void Start()
		{
			_inviteButton.onClick.AddListener(OnClick);
		}

		private void OnClick()
		{
			// Calls the VK apps.sendRequest method with the friend's id and the localized invite
			// message as query parameters.
			var request = new VKRequest
			{
				url = string.Format("apps.sendRequest?type=invite&user_id={0}&text={1}", _friendVkData.Id, _localizer.Convert("%FB_INVITE_MESSAGE%")),
				CallBackFunction = VkFriendInviteCallback
			};
			VkApi.VkApiInstance.Call(request);
		}

		private void VkFriendInviteCallback(VKRequest request)
		{
			if (request.error != null)
			{
				_popupManager.ShowWarningPopup("", _localizer.Convert("%VK_INVITE_ERROR%"), "OK");
				Debug.LogWarning("VkFriendInviteCallback error " + request.error.error_code + ": " + request.error.fullJson);
				// On error the button stays enabled and its text unchanged, so the invite can be
				// sent again.
				return;
			}
			_inviteButton.interactable = false;
			_buttonText.text = _localizer.Convert("%FRIEND_INVITED%");
		}
	}
}
