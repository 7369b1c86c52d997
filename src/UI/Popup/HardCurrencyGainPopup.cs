/*
 * A timed popup that reports a hard-currency gain, set through a write-only amount and icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI.Popup
{
    public class HardCurrencyGainPopup : TimeoutPopup
    {
        [SerializeField]
        private Text m_text;

        [SerializeField]
        private Image m_icon;

        public float amount
        {
            set
            {
                // The amount is floored, so 12.9 shows as "12". It sits on its own line between
                // the two localized strings.
                m_text.text = Localizer.Instance.Convert("%HARD_CURRENCY_GAIN_A%") + "\n" + Mathf.FloorToInt(value) + "\n" + Localizer.Instance.Convert("%HARD_CURRENCY_GAIN_B%");
            }
        }

        public Sprite icon
        {
            set
            {
                m_icon.sprite = value;
            }
        }
    }
}
