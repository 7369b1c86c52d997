/*
 * Shows its own GameObject only while the localizer's active locale equals the serialized locale
 * code, and re-checks this at Start, on every enable and whenever a localization event fires.
 */
using Utils.Localization;
using UnityEngine;
using Zenject;

namespace UI.Helpers
{
    public class LocaleVisibleSwitcher : MonoBehaviour
    {
        [SerializeField]
        private string _locale = "ru";

        [Inject]
        private Localizer _localizer;

        private bool IsLocaleRight
        {
            get { return _localizer.GetActiveLocale() == _locale; }
        }

        /// <summary>
        /// Subscribing in Awake rather than OnEnable keeps the handler alive while the object is
        /// inactive, so a later locale change can switch it back on.
        /// </summary>
        private void Awake()
        {
            EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
        }

        private void Start()
        {
            UpdateVisible();
        }

        private void OnEnable()
        {
            UpdateVisible();
        }

        private void OnDestroy()
        {
            EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
        }

        private void OnLocaleChanged(Localizer.LocalizeTextsEvent args)
        {
            UpdateVisible();
        }

        private void UpdateVisible()
        {
            gameObject.SetActive(IsLocaleRight);
        }
    }
}
