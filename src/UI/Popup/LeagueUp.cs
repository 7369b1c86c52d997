/*
 * Announces entry into a league. EnterLeague marks a modal window as active, sets the logo and
 * league text, and stores the league data. It hides the share button when there is no Facebook
 * login. ShareInFB reads that stored data, so EnterLeague must run first. It hides the button and
 * sends a caption, image URL and localized league name to the server manager's Facebook share,
 * then tracks the share.
 */
using UnityEngine;
using System;
using UI.Popup;
using UnityEngine.UI;
using Utils.Localization;

namespace UI.Popup
{
    public class LeagueUp : Popup
    {
        [SerializeField]
        string _shareCaptionStringFormat = "{0} {1}";

        [SerializeField]
        private Image m_logo;

        [SerializeField]
        private Text m_leagueText;

        [SerializeField]
        private Animator m_animator;

        [SerializeField]
        private Button m_shareButton;

        Data.LeagueData m_league;

        [System.Serializable]
        class Locales
        {
            [SerializeField]
            string _shareCaptionId = "%LEAGUE_ENTRANCE_TITLE%";
            public string ShareCaptionId { get { return _shareCaptionId; } }
        }

        [SerializeField]
        Locales _locales;

        public void EnterLeague(string league, Sprite logo, Data.LeagueData data)
        {
            PlayerMenu.SetModalWindowActive(true);

            // A null logo keeps the sprite already on the image.
            if (logo != null)
                m_logo.sprite = logo;

            m_leagueText.text = league;
			m_league = data;
			
			if(!Facebook.Unity.FB.IsLoggedIn)
				m_shareButton.gameObject.SetActive(false);
        }

        public void ShareInFB()
        {
            string league = Localizer.Instance.Convert(m_league.name);
            string imageUrl = m_league.shareImageUrl;
			
            string caption = string.Format(_shareCaptionStringFormat, Localizer.Instance.Convert(_locales.ShareCaptionId), league);
			
			// The button is hidden before sharing, so the share runs once per popup.
			m_shareButton.gameObject.SetActive(false);
            ServerManager.Instance.ShareInFacebook(caption, imageUrl, league);
            AnalyticsManager.Instance.TrackFacebookShare(league);
        }
    }
}
