/*
 * Fills a player summary from a server player record. It shows a localized template that combines
 * nickname and level, plus soft and hard currency counts when those text fields are assigned. The
 * description line is set separately through SetDescription.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI
{
    public class PlayerInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Text _nicknameAndLevel;
        [SerializeField]
        private Text _softCurrency;
        [SerializeField]
        private Text _hardCurrency;

        [Inject]
        private Localizer _localizer;

        public void SetPlayerInfo(Server.PlayerInfo playerInfo)
        {
            // The nickname label has no null check, so it must be assigned in the inspector.
            _nicknameAndLevel.text = _localizer.Convert("%NICKNAME_AND_LEVEL_TEMPLATE%", playerInfo.Nickname, playerInfo.Level);
            // Both currency labels are optional, so a panel can leave them unassigned.
            if (_softCurrency != null)
            {
                _softCurrency.text = playerInfo.SoftCurrency.ToString();
            }

            if (_hardCurrency != null)
            {
                _hardCurrency.text = playerInfo.HardCurrency.ToString();
            }
        }

        public void SetDescription(string description)
        {
            _description.text = description;
        }
    }
}
