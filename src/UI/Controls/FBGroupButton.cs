using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Controls
{
	[RequireComponent(typeof(Button))]
	public class FBGroupButton : MonoBehaviour
	{
		private const string FbGroupUrl = "https://www.facebook.com/ExampleGamePage/";

		[Inject]
		private ServerManager _serverManager;

		private Button _thisButton;

		private void Awake()
		{
			_thisButton = GetComponent<Button>();
			_thisButton.onClick.AddListener(OnClick);
		}

		private void OnClick()
		{
			Application.OpenURL(FbGroupUrl);
#if UNITY_ANDROID
			BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_GoToFacebookGroup);
#endif
		}
	}
}
