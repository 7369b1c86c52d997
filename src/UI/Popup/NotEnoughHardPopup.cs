/*
 * Closes this popup, then asks the PopupManager singleton to open the shop.
 */
using UI.Controls;
using UnityEngine;
using Zenject;
using UnityEngine.UI;

namespace UI.Popup
{
    public class NotEnoughHardPopup : Popup
    {
        public void CloseAndShowShop()
        {
            Close();
            PopupManager.Instance.ShowShop();
        }
    }
}
