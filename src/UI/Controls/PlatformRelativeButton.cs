/*
 * Chooses the button's sprites by platform at Awake: an iPhone player gets the iOS set, and every
 * other platform, editor included, gets the Android set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
	[RequireComponent(typeof(Button))]
	public class PlatformRelativeButton : MonoBehaviour
	{

		[SerializeField]
		private ButtonSprites _onAndroid;
		[SerializeField]
		private ButtonSprites _onIos;

		private Button _thisButton;

		private void Awake()
		{
			_thisButton = GetComponent<Button>();

			SetSprites(Application.platform == RuntimePlatform.IPhonePlayer ? _onIos : _onAndroid);
		}

		private void SetSprites(ButtonSprites buttonSprites)
		{
			_thisButton.image.sprite = buttonSprites.Active;
			// Pressed and highlighted states reuse the active sprite, so only the disabled state
			// looks different.
			_thisButton.spriteState = new SpriteState
			{
				disabledSprite = buttonSprites.Inactive,
				pressedSprite = buttonSprites.Active,
				highlightedSprite = buttonSprites.Active
			};
		}

		/// <summary>
		/// Serializable so both sprite pairs can be set in the inspector.
		/// </summary>
		[System.Serializable]
		private struct ButtonSprites
		{
			public Sprite Active;
			public Sprite Inactive;

			public ButtonSprites(Sprite active, Sprite inactive)
			{
				Active = active;
				Inactive = inactive;
			}
		}
	}
}
