/*
 * Binds the generic chest button base to the free-offers service.
 */
using FreeOffers;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls {
  [RequireComponent(typeof(Button))]
  public class FreeOfferChestButton : AbstractChestButton<FreeOffersService> {}
}
