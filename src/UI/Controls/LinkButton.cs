/*
 * Opens the serialized URL via Application.OpenURL each time the sibling Button is clicked; the
 * listener is added in Awake.
 */
using Constants;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Controls
{
	[RequireComponent(typeof(Button))]
	public class LinkButton : MonoBehaviour
	{
		[SerializeField] private string _link;

		private Button _thisButton;
		
		[Inject]
		private ServerManager _serverManager;

		private void Awake()
		{
			_thisButton = GetComponent<Button>();
			_thisButton.onClick.AddListener(OnClick);
		}

		private void OnClick()
		{
			Application.OpenURL(_link);
		}
	}
}
