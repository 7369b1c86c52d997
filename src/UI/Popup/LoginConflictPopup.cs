/*
 * Lets the player settle a login conflict between two accounts. SetAuthResult picks the social or
 * device text set from the conflict code and fills the first panel with ConflictPlayer and the
 * second with FirstMatchPlayer. It then wires each button to open a confirmation popup for that
 * player. Confirming the first choice logs in with the game-service resolve code. Confirming the
 * second choice logs out of the games service first and then logs in with the device-or-social
 * code. After either choice the doors close if they are open, and the popup closes.
 */
using UnityEngine;
using UnityEngine.UI;

using Server;

using Utils.Localization;

using Zenject;


namespace UI.Popup
{
    public class LoginConflictPopup : Popup
    {
        [SerializeField]
        private Text _conflictDescription;

        [SerializeField]
        private PlayerInfoPanel _firstVariantPlayerInfo;
        [SerializeField]
        private PlayerInfoPanel _secondVariantPlayerInfo;

        [SerializeField]
        private Button _firstVariantButton;
        [SerializeField]
        private Button _secondVariantButton;

        [Inject]
        private Localizer _localizer;
        [Inject]
        private PopupManager _popupManager;

        public void SetAuthResult(AuthResult authResult)
        {
            // Each text set serves two conflict codes. An unknown code leaves the texts and button
            // listeners unset, but both panels still receive player info.
            switch (authResult.ConflictCode)
            {
                case AuthResult.DeviceAndGameServiceConflict:
                    PrepareViewForConflictWithGameService(authResult);
                    break;
                case AuthResult.SocialAndGameServiceConflict:
                    PrepareViewForConflictWithSocial(authResult);
                    break;
                case AuthResult.PlayerIdAndGameServiceConflict:
                    PrepareViewForConflictWithGameService(authResult);
                    break;
                case AuthResult.SocialAndPlayerIdConflict:
                    PrepareViewForConflictWithSocial(authResult);
                    break;
            }

            _firstVariantPlayerInfo.SetPlayerInfo(authResult.ConflictPlayer);
            _secondVariantPlayerInfo.SetPlayerInfo(authResult.FirstMatchPlayer);
        }

        private void PrepareViewForConflictWithSocial(AuthResult authResult)
        {
            _conflictDescription.text = _localizer.Convert("%LOGIN_CONFLICT_WITH_SOCIAL%");
            _firstVariantPlayerInfo.SetDescription(_localizer.Convert("%LOGIN_CONFLICT_SOCIAL_FIRST_VARIANT%"));
            _secondVariantPlayerInfo.SetDescription(_localizer.Convert("%LOGIN_CONFLICT_SOCIAL_SECOND_VARIANT%"));

            // AddListener appends, so each further SetAuthResult call adds one more handler to
            // each button. The lambdas capture authResult, so the click uses the players from that
            // call.
            _firstVariantButton.onClick.AddListener(() => _popupManager.ShowLoginConfirmPopup(authResult.ConflictPlayer, ProcessFirstVariant, null, isReported: false, canClose: true, destroyWithProgressBar: true));
            _secondVariantButton.onClick.AddListener(() => _popupManager.ShowLoginConfirmPopup(authResult.FirstMatchPlayer, ProcessSecondVariant, null, isReported: false, canClose: true, destroyWithProgressBar: true));
        }

        private void PrepareViewForConflictWithGameService(AuthResult authResult)
        {
            _conflictDescription.text = _localizer.Convert("%LOGIN_CONFLICT_WITH_DEVICE%");
            _firstVariantPlayerInfo.SetDescription(_localizer.Convert("%LOGIN_CONFLICT_DEVICE_FIRST_VARIANT%"));
            _secondVariantPlayerInfo.SetDescription(_localizer.Convert("%LOGIN_CONFLICT_DEVICE_SECOND_VARIANT%"));

            _firstVariantButton.onClick.AddListener(() => _popupManager.ShowLoginConfirmPopup(authResult.ConflictPlayer, ProcessFirstVariant, null, isReported: false, canClose: true, destroyWithProgressBar: true));
            _secondVariantButton.onClick.AddListener(() => _popupManager.ShowLoginConfirmPopup(authResult.FirstMatchPlayer, ProcessSecondVariant, null, isReported: false, canClose: true, destroyWithProgressBar: true));
        }

        private void ProcessFirstVariant()
        {
            // This path keeps the games service signed in and resolves the conflict with the
            // game-service code.
            ServerManager.Instance.Login(AuthResult.GameServiceAccountResolveCode);
            if (Doors.Instance.IsOpen)
            {
                Doors.Instance.Close();
            }
            Close();
        }

        private void ProcessSecondVariant()
        {
            // Unlike the first variant, this one signs out of the games service before logging in.
            Utils.GamesService.GamesServiceManager.Instance.Logout();
            ServerManager.Instance.Login(AuthResult.DeviceOrSocialResolveCode);
            if (Doors.Instance.IsOpen)
            {
                Doors.Instance.Close();
            }
            Close();
        }
    }
}
