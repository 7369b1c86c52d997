using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace Utils.Localization
{
    /// <summary>
    /// Replaces the %KEY% tokens of a text with the active locale's strings. The strings live in
    /// Resources/Localization, one object per language ({"english": {"KEY": "text"}, ...}); the
    /// chosen locale is kept in PlayerPrefs.
    /// </summary>
    public class Localizer : BehaviourSingleton<Localizer>
    {
        /// <summary>
        /// Sent when the locale changes, so the texts on screen can be converted again.
        /// </summary>
        public class LocalizeTextsEvent : EventManager.IEvent
        {
        }

        private const string ResourcePath = "Localization";
        private const string LocalePrefsKey = "locale";

        /// <summary>
        /// Left in the text on purpose: the popups put the player's name there after converting.
        /// </summary>
        private const string PlayerKey = "PLAYER";

        /// <summary>
        /// Locale ids and the language each one reads in the strings file, in switching order. The
        /// first one is the default and the fallback for a missing text.
        /// </summary>
        private static readonly string[] ms_locales = { "en", "ru" };
        private static readonly string[] ms_languages = { "english", "russian" };

        private static readonly Regex ms_token = new Regex("%([A-Za-z][A-Za-z0-9_]*)%");

        private Dictionary<string, Dictionary<string, string>> m_texts;
        private readonly HashSet<string> m_warnedKeys = new HashSet<string>();
        private int m_localeIndex;

        /// <summary>
        /// Converts every known %KEY% in the text to the active locale, then fills {0}, {1}... with
        /// the arguments. An unknown token stays as it is.
        /// </summary>
        public string Convert(string key, params object[] args)
        {
            Load();
            return Translate(key, ms_languages[m_localeIndex], args);
        }

        /// <summary>
        /// Converts the text to the given language (for example "english") whatever the active
        /// locale is.
        /// </summary>
        public string ConvertLang(string key, string language)
        {
            Load();
            return Translate(key, language, null);
        }

        /// <summary>
        /// The active locale id, "en" or "ru".
        /// </summary>
        public string GetActiveLocale()
        {
            Load();
            return ms_locales[m_localeIndex];
        }

        /// <summary>
        /// Moves to the next locale, saves it and tells the listeners.
        /// </summary>
        public void SwitchLocale()
        {
            Load();
            m_localeIndex = (m_localeIndex + 1) % ms_locales.Length;
            PlayerPrefs.SetString(LocalePrefsKey, ms_locales[m_localeIndex]);
            PlayerPrefs.Save();
            EventManager.Send(new LocalizeTextsEvent());
        }

        private string Translate(string text, string language, object[] args)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            Dictionary<string, string> texts;
            m_texts.TryGetValue(language, out texts);
            string result = ms_token.Replace(text, match => Lookup(match, texts));

            if (args != null && args.Length > 0)
            {
                try
                {
                    result = string.Format(result, args);
                }
                catch (FormatException)
                {
                    Debug.LogWarning("Localizer: cannot fill the arguments of \"" + result + "\"");
                }
            }

            return result;
        }

        private string Lookup(Match match, Dictionary<string, string> texts)
        {
            string key = match.Groups[1].Value;
            string value;
            if (texts != null && texts.TryGetValue(key, out value))
            {
                return value;
            }

            Dictionary<string, string> fallback;
            if (m_texts.TryGetValue(ms_languages[0], out fallback) && fallback.TryGetValue(key, out value))
            {
                return value;
            }

            if (key != PlayerKey && m_warnedKeys.Add(key))
            {
                Debug.LogWarning("Localizer: no text for " + match.Value);
            }

            return match.Value;
        }

        /// <summary>
        /// Reads the strings and the saved locale on first use, which may come before Awake when the
        /// instance is injected.
        /// </summary>
        private void Load()
        {
            if (m_texts != null)
            {
                return;
            }

            TextAsset asset = Resources.Load<TextAsset>(ResourcePath);
            if (asset != null)
            {
                m_texts = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(asset.text);
            }
            else
            {
                Debug.LogError("Localizer: Resources/" + ResourcePath + " is missing");
                m_texts = new Dictionary<string, Dictionary<string, string>>();
            }

            m_localeIndex = Math.Max(0, Array.IndexOf(ms_locales, PlayerPrefs.GetString(LocalePrefsKey, ms_locales[0])));
        }
    }
}
