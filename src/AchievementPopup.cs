/*
 * Shows a popup whose text is the localized form of the title set before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementPopup : MonoBehaviour {

	[SerializeField]
	private Text m_text;

	public string title;
	// Use this for initialization
	void Start () {
		m_text.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(title);
	}

	void DestroyThis()
	{
		Destroy(gameObject);
	}

}
