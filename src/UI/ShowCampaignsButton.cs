/*
 * Makes the attached button open the campaign tab of the player menu. The click is hooked up in
 * Start, after Awake has cached the button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Button))]
    public class ShowCampaignsButton : MonoBehaviour
    {
        private Button _thisButton;

        private void Awake()
        {
            _thisButton = GetComponent<Button>();
        }

        private void Start()
        {
            _thisButton.onClick.AddListener(() =>
                NonPersistentSingleton<PlayerMenu>.Instance.Switch(PlayerMenuTabType.Campaign));
        }
    }
}
