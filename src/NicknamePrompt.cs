/*
 * Handles nickname entry. On start it prefills the field from the signed-in games-service user
 * name and loads the blocked-word lists from a JSON resource. TryName checks, in order, that a
 * gender is chosen, the length is 3 to 12, and the text has no space. It then checks the
 * lowercased, digit-normalized text against the black list by substring and the brown list by
 * exact match. On success it stores the gender, saves it in Achievements, shows a load popup and
 * sends the original text to the server. Each failure shows a localized error that fades out after
 * about 2 s.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Utils.GamesService;
using Utils.Localization;
using Data;
using Newtonsoft.Json;
using DG.Tweening;

public class NicknamePrompt : NonPersistentSingleton<NicknamePrompt>
{
    private const string LocChooseGender = "%NP_CHOOSE_GENDER%";
    private const string LocErrorTooShort = "%NP_ERROR_TOO_SHORT%";
    private const string LocErrorTooLong = "%NP_ERROR_TOO_LONG%";
    private const string LocErrorSpace = "%NP_ERROR_SPACE%";
    private const string LocErrorBlackList = "%NP_ERROR_BLACK_LIST%";
    private const string LocErrorBrownList = "%NP_ERROR_BROWN_LIST%";

    [SerializeField]
    private GameObject m_promptWindow;
    [SerializeField]
    private Text m_errorText;
    [SerializeField]
    private CanvasGroup m_errorGroup;

    private InputField _inputField;

    private List<string> _blackList = new List<string>();
    private List<string> _brownList = new List<string>();

    private Genders _chosenGender = Genders.None;

    private float _errorTimer = 0f;

    private void Start()
    {
        _inputField = m_promptWindow.GetComponent<InputField>();
        if (_inputField != null && string.IsNullOrEmpty(_inputField.text))
        {
            if (GamesServiceManager.Instance.IsLoggedIn() && UnityEngine.Social.localUser != null)
            {
                string userName = UnityEngine.Social.localUser.userName;
                // Truncated to 12 characters, the longest name TryName accepts.
                _inputField.text = userName.Substring(0, Math.Min(userName.Length, 12));
            }
        }

        string nickFilterAsset = Resources.Load<TextAsset>("NickFilter").text;
        // The JSON resource must hold "BlackList" and "BrownList" keys that map to lists of
        // strings.
        var nickFilter = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(nickFilterAsset);
        _blackList = nickFilter["BlackList"];
        _brownList = nickFilter["BrownList"];

        FirstTimeFlow.Instance.ShowDialog();
    }

    public void NameFailed(string error, params object[] args)
    {
        m_errorText.text = BehaviourSingleton<Localizer>.Instance.Convert(error, args);
        // Update counts this down and fades the error out when it reaches zero.
        _errorTimer = 2f;
        m_errorGroup.DOFade(1f, 0.3f).Play();
    }

    private void Update()
    {
        if (_errorTimer > 0f)
        {
            _errorTimer -= Time.deltaTime;
            if (_errorTimer <= 0f)
            {
                m_errorGroup.DOFade(0f, 0.3f).Play();
            }
        }

        // Escape, which is also the Android back button, quits the app from this prompt.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            AppManager.Quit();
        }
    }

    public void SetGender(Genders gender)
    {
        _chosenGender = gender;
    }

    public void TryName()
    {
        if (_chosenGender == Genders.None)
        {
            NameFailed(LocChooseGender);
            return;
        }
        string text = _inputField.text;

        // Names of 2 characters or fewer are rejected, so 3 to 12 characters pass.
        if (text.Length <= 2)
        {
            NameFailed(LocErrorTooShort);
            return;
        }

        if (text.Length > 12)
        {
            NameFailed(LocErrorTooLong);
            return;
        }
        if (text.Contains(" "))
        {
            NameFailed(LocErrorSpace);
            return;
        }
        
        // Maps common digit substitutions to letters before filtering, for example "H3ll0" becomes
        // "hello".
        var l33ttext = text.ToLower();
        l33ttext = l33ttext.Replace("0", "o");
        l33ttext = l33ttext.Replace("1", "i");
        l33ttext = l33ttext.Replace("3", "e");
        l33ttext = l33ttext.Replace("4", "a");
        l33ttext = l33ttext.Replace("5", "s");
        l33ttext = l33ttext.Replace("7", "t");

        foreach (var listElement in _blackList)
        {
            if (l33ttext.Contains(listElement))
            {
                NameFailed(LocErrorBlackList, listElement);
                return;
            }
        }
        
        // Brown-list words block only a name that equals them exactly, while black-list words
        // block any name that contains them.
        foreach (var listElement in _brownList)
        {
            if (l33ttext.Equals(listElement))
            {
                NameFailed(LocErrorBrownList, listElement);
                return;
            }
        }

        Singleton<PlayerData>.Instance.Gender = _chosenGender;
        BehaviourSingleton<Achievements>.Instance.Set<int>("gender", (int)_chosenGender);
        BehaviourSingleton<Achievements>.Instance.SaveFile();
        BehaviourSingleton<UI.Popup.PopupManager>.Instance.ShowLoadPopup();
        // The original text is sent, not the normalized form used for filtering.
        BehaviourSingleton<ServerManager>.Instance.SetNickname(text);
    }
}
