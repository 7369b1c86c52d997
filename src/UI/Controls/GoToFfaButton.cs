/*
 * Hooks the attached Button's click to the player menu's switch into a free-for-all battle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
	[RequireComponent(typeof(Button))]
	public class GoToFfaButton : MonoBehaviour
	{
		private void Awake()
		{
			var button = GetComponent<Button>();
			button.onClick.AddListener(GoToFfaBattle);
		}

		private void GoToFfaBattle()
		{
			NonPersistentSingleton<PlayerMenu>.Instance.GoToFFA();
		}
	}
}
