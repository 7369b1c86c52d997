/*
 * Shows a ship's image and localized reward text. When a waypoint was given, it flies the ship
 * image to that point as the popup closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
	public class ReferredShipInfoPopup : global::UI.Popup.Popup
	{
		[SerializeField]
		private Image _shipImage;

		[SerializeField]
		private Text _shipReward;

		[SerializeField]
		private Tweens.MoveToTween _shipMoving;

		[Inject]
		private Localizer _localizer;

		[Inject]
		private Data.BlueprintDatabase _blueprintDatabase;

		[Inject]
		private PopupManager _popupManager;

		private string _shipId;

		private Vector3 _shipWaypoint;

		private bool _needToMoveShip;

		public void SetShip(string shipId, Transform shipWaypoint = null)
		{
			if (shipWaypoint != null)
			{
				_shipWaypoint = (Vector3)PointerHelper.GetScreenCoordinates(shipWaypoint);
				_needToMoveShip = true;
			}
			_shipId = shipId;
			Data.Blueprint blueprint = _blueprintDatabase.GetBlueprint(shipId);
			if (_shipReward != null)
			{
				// The reward text field is optional, and the blueprint's required level is passed
				// with the ship id into the localized string.
				_shipReward.text = _localizer.Convert("%SP_SHIP_REWARD%", shipId, blueprint.requiredLevel);
			}
			ShipSpriteCache.LoadToImage(_shipId, _shipImage);
		}

		public override void Close()
		{
			base.Close();
			if (_needToMoveShip)
			{
				// The tween object is moved under the popup manager, keeping its world position,
				// so it is no longer under the closed popup while it moves.
				_shipMoving.transform.SetParent(_popupManager.transform, true);
				_shipMoving.MoveTo(_shipWaypoint);
			}
		}
	}
}
