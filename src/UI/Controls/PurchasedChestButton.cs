/*
 * Binds the generic chest button base to the purchases service.
 */
using Purchases;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls {
  [RequireComponent(typeof(Button))]
  public class PurchasedChestButton : AbstractChestButton<PurchasesService> {}
}
