/*
 * Timed popup for a daily reward whose write-only count properties each set an amount label and
 * show that amount's holder only for positive values.
 */
using Monitors;
using Purchases;
using UI.Labels;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Popup
{
    public class DailyRewardPopup : TimeoutPopup
    {
        [SerializeField]
        private Text hardAmount;

        [SerializeField]
        private Text softAmount;

        [SerializeField]
        private Text xpAmount;


        [SerializeField]
        private GameObject hardHolder;

        [SerializeField]
        private GameObject xpHolder;

        [SerializeField]
        private GameObject softHolder;


        /// <summary>
        /// A value of 0 or below hides the holder but the label text is still written; for example,
        /// -5 leaves "-5" in a hidden label.
        /// </summary>
        public int hardCount
        {
            set
            {
                hardHolder.SetActive(value > 0);
                hardAmount.text = value.ToString();
            }
        }

        public int softCount
        {
            set
            {
                softHolder.SetActive(value > 0);
                softAmount.text = value.ToString();
            }
        }

        public int xpCount
        {
            set
            {
                xpHolder.SetActive(value > 0);
                xpAmount.text = value.ToString();
            }
        }
    }
}
