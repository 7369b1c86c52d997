/*
 * Shows an integer with a configurable prefix, so 50 with the default prefix reads "+50".
 */
using UnityEngine;
using UnityEngine.UI;


namespace UI.Rewards
{
    public class AmountBonusPanel : MonoBehaviour
    {
        [SerializeField]
        private string _prefix = "+";
        [SerializeField]
        private Text _amount;

        public void SetAmount(int value)
        {
            _amount.text = _prefix + value;
        }
    }
}
