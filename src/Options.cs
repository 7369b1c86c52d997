/*
 * Runs the options panel by copying the Settings asset into the toggles when enabled, writing
 * toggle changes back, and saving on disable and on application pause. It shows connection state
 * for the social networks and the games service, and redraws labels when the localizer raises
 * LocalizeTextsEvent or a SocialLoginEvent arrives. The active locale is noted on enable; if it
 * differs on disable, the PlayerMenu scene is closed and reloaded. Logging out of a social network
 * passes two yes/no popups before ServerManager.Logout runs.
 */
using Audio;
using Data;
using Facebook.Unity;
using UI.Popup;
using UnityEngine;
using com.playGenesis.VkUnityPlugin;
using UnityEngine.UI;
using UI;
using System;
using Utils.GamesService;
using Utils.Localization;
using Utils.ReplayRecord;
using Object = UnityEngine.Object;

public class Options : MonoBehaviour
{
    [SerializeField]
    private Toggle m_soundToggle;
    [SerializeField]
    private Toggle m_expertToggle;
    [SerializeField]
    private Toggle m_recordingToggle;
    [SerializeField]
    private Credits m_creditsPopup;

    [SerializeField]
    private Text _socialNetworkLabel;
    [SerializeField]
    private Image _socialNetworkImage;
    [SerializeField]
    private Sprite _logoutState;
    [SerializeField]
    private Sprite _loginVkState;
    [SerializeField]
    private Sprite _loginFacebookState;

    [SerializeField]
    private Text m_gamesServiceLabel;


    [SerializeField]
    private Image m_gamesServiceLogo;

    [SerializeField]
    private Sprite[] m_gamesServiceLogos;

    [SerializeField]
    private Text m_languagesIdLabel;

    [SerializeField]
    private OptionsLocales locales;

    private string _lastLocale;


    /// <summary>
    /// Holds localization keys that Localizer.Convert turns into the connect and connected texts;
    /// being serializable, they can be set in the inspector.
    /// </summary>
    [Serializable]
    private class OptionsLocales {
        public string connectId = "%CONNECT%";
        public string connectedId = "%CONNECTED%";
    }

    //-------------------------------------------------------
    private void Awake()
    {
        // Subscribed from Awake until OnDestroy, unlike the locale event, so login results that
        // arrive while the panel is disabled still reach it.
        EventManager.Attach<SocialLoginEvent>(OnFBLogin);
    }


    //-------------------------------------------------------
    private void OnDestroy()
    {
        EventManager.Detach<SocialLoginEvent>(OnFBLogin);
    }


    //-------------------------------------------------------
    private void OnEnable()
    {
        // Kept so OnDisable can tell whether SwitchLanguage changed the locale while the panel was
        // open.
        _lastLocale = BehaviourSingleton<Localizer>.Instance.GetActiveLocale();

        m_soundToggle.isOn = Data.CustomScriptableObject<Settings>.Instance.SoundEnabled;
        m_expertToggle.isOn = Data.CustomScriptableObject<Settings>.Instance.ExpertModuleView;
        m_recordingToggle.isOn = Data.CustomScriptableObject<Settings>.Instance.RecordingEnabled;
        // The Platform enum value is used as an array index, so m_gamesServiceLogos needs one
        // sprite per platform, in enum order.
        m_gamesServiceLogo.sprite = m_gamesServiceLogos[(int)GamesServiceManager.Instance.Platform];
        UpdateLocales();

        RefreshSocialNetwork();

        EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleUpdated);
    }    


    //-------------------------------------------------------
    private void OnDisable()
    {
        // Settings are saved before the locale check, so toggle changes persist even when the
        // scene reloads.
        Data.CustomScriptableObject<Settings>.Instance.Save();
        EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleUpdated);

        if (_lastLocale == BehaviourSingleton<Localizer>.Instance.GetActiveLocale()) {
            return;
        }

        // A changed locale reloads PlayerMenu; HideLoadPopup is handed over as the callback.
        BehaviourSingleton<Doors>.Instance.CloseAndChangeScene("PlayerMenu", BehaviourSingleton<PopupManager>.Instance.HideLoadPopup);
    }


    //-------------------------------------------------------
    private void OnApplicationPause(bool pauseStatus)
    {
        Data.CustomScriptableObject<Settings>.Instance.Save();
    }


    //-------------------------------------------------------
    private void OnLocaleUpdated(Localizer.LocalizeTextsEvent e) {
        UpdateLocales();

        RefreshSocialNetwork();
    }


    private void UpdateLocales() {
        m_gamesServiceLabel.text = BehaviourSingleton<Localizer>.Instance.Convert(GamesServiceManager.Instance.IsLoggedIn() ? locales.connectedId : locales.connectId);
        // The label shows the active locale id in upper case.
        m_languagesIdLabel.text = BehaviourSingleton<Localizer>.Instance.GetActiveLocale().ToUpper();
    }


    private void RefreshSocialNetwork() {
        // Either network being logged in counts as connected.
        string localeId = 
            (FB.IsLoggedIn||VkApi.VkApiInstance.IsUserLoggedIn) 
            ? locales.connectedId : locales.connectId;

        _socialNetworkLabel.text = BehaviourSingleton<Localizer>.Instance.Convert(localeId);

        // VK is checked first, so its sprite wins when both networks report a login.
        if (VkApi.VkApiInstance.IsUserLoggedIn)
        {
            _socialNetworkImage.sprite = _loginVkState;
        }
        else if (FB.IsLoggedIn)
        {
            _socialNetworkImage.sprite = _loginFacebookState;
        }
        else {
            _socialNetworkImage.sprite = _logoutState;
        }
        
    }


    //-------------------------------------------------------
    public void ToggleSound()
    {
        // Called after the toggle changes, so isOn already holds the new state that is stored and
        // sent to AudioManager.
        Data.CustomScriptableObject<Settings>.Instance.SoundEnabled = m_soundToggle.isOn;
        BehaviourSingleton<AudioManager>.Instance.SetSoundEnabled(Data.CustomScriptableObject<Settings>.Instance.SoundEnabled);
    }

    //-------------------------------------------------------
    public void ShowCredits()
    {
        BehaviourSingleton<PopupManager>.Instance.InstantiateCustom(m_creditsPopup);
    }


    //-------------------------------------------------------
    public void ToggleExpertModuleView()
    {
        Data.CustomScriptableObject<Settings>.Instance.ExpertModuleView = m_expertToggle.isOn;
        BehaviourSingleton<AnalyticsManager>.Instance.TrackExpertView(m_expertToggle.isOn);
    }


    //-------------------------------------------------------
    public void ToggleRecordingEnabled()
    {
        Data.CustomScriptableObject<Settings>.Instance.RecordingEnabled = m_recordingToggle.isOn;
        // The setting is stored and ReplayRecordManager is switched to match.
        ReplayRecordManager.Instance.SetEnabled(m_recordingToggle.isOn);
    }

    public void ConnectToSocialNetwork() {
        // When logged in, logging out takes two confirmations; when not, the network choice popup
        // opens.
        if (FB.IsLoggedIn || VkApi.VkApiInstance.IsUserLoggedIn)
        {
            BehaviourSingleton<PopupManager>.Instance.ShowYesNoPopup(
              "", 
              "%SOCIAL_LOGOUT_TIP%", 
              "%OK%",
              "%CANCEL%",
              YesCallbackSocialNetworkSelectPopup,
              NoCallbackSocialNetworkSelectPopup,
              true,
              true);
        }
        else {
            BehaviourSingleton<PopupManager>.Instance.ShowSocialNetworkSelectPopup();
        }
    }


    //-------------------------------------------------------
    private void NoCallbackSocialNetworkSelectPopup()
    {
    }

    /// <summary>
    /// The first "yes" only opens the second confirmation popup; logout happens in
    /// YesCallbackOnLogoutConfirm.
    /// </summary>
    private void YesCallbackSocialNetworkSelectPopup()
    {
        BehaviourSingleton<PopupManager>.Instance.ShowYesNoPopup(
            "",
            "%SOCIAL_LOGOUT_CONFIRM%",
            "%OK%",
            "%CANCEL%",
            YesCallbackOnLogoutConfirm,
            NoCallbackOnLogoutConfirm,
            true,
            true);
    }


    // click on logout button
    //-------------------------------------------------------
    private void NoCallbackOnLogoutConfirm()
    {
    }

    private void YesCallbackOnLogoutConfirm()
    {
        // Shows the loading popup, asks ServerManager to log out, and sets the label to the
        // connect text.
        BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
        BehaviourSingleton<ServerManager>.Instance.Logout();
        _socialNetworkLabel.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.connectId);
    }


    //-------------------------------------------------------
    private void OnFBLogin(SocialLoginEvent e)
    {
        // Analytics are tracked only on success, but the display is refreshed for every login
        // event.
        if (e.Success) {
            BehaviourSingleton<AnalyticsManager>.Instance.TrackFacebookLogin("Options");
        }

        RefreshSocialNetwork();
    }


    //-------------------------------------------------------
    public void ConnectToGamesService() {
        // The same button logs in or logs out, depending on the current games service state.
        if (GamesServiceManager.Instance.IsLoggedIn()) {
            GamesServiceManager.Instance.Logout();
            m_gamesServiceLabel.text = BehaviourSingleton<Localizer>.Instance.Convert(locales.connectId);
        } else {
            GamesServiceManager.Instance.Login(OnGamesServiceLogin);
        }
    }    


    //-------------------------------------------------------
    public void SwitchLanguage()
    {
        // Any scene reload for the new language happens later, in OnDisable.
        BehaviourSingleton<Localizer>.Instance.SwitchLocale();
    }


    //-------------------------------------------------------
    private void OnGamesServiceLogin(bool result) {
        // The login result picks the connected or connect text.
        m_gamesServiceLabel.text = BehaviourSingleton<Localizer>.Instance.Convert(result ? locales.connectedId : locales.connectId);
    }
}
