/*
 * A popup with a title, a message and one button. Each property writes straight into its Text
 * field, and OnButton runs the optional callback, then closes through the base Close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI.Popup
{
    public class GenericPopup : Popup
    {
        [SerializeField]
        private Text m_titleText;

        [SerializeField]
        private Text m_messageText;

        [SerializeField]
        private Text m_buttonText;

        public string title
        {
            set { m_titleText.text = value; }
            get { return m_titleText.text; }
        }

        /// <summary>
        /// Write-only. Only the title can be read back, from its Text field.
        /// </summary>
        public string message
        {
            set { m_messageText.text = value; }
        }
        
        public string buttonText
        {
            set { m_buttonText.text = value; }
        }

        private Action m_callback = null;
        public Action callback
        {
            get
            {
                return m_callback;
            }
            set
            {
                m_callback = value;
            }
        }

        /// <summary>
        /// The callback runs before Close, so it runs while the popup still exists. With no
        /// callback the button only closes the popup.
        /// </summary>
        public void OnButton()
        {
            if(m_callback != null)
            {
                m_callback.Invoke();
            }

            Close();
        }
    }
}
