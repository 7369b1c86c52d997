/*
 * Shows a ship reward: a localized line built from the ship id and its blueprint's required level,
 * plus an image that ShipSpriteCache loads into the Image. SetShip is virtual so that subclasses
 * can replace this filling.
 */
using Data;
using ShipBuilding.Modules;

using UnityEngine;
using UnityEngine.UI;

using Utils.Localization;

using Zenject;


namespace UI.Rewards
{
    public class ShipBonusPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _shipName;
        [SerializeField]
        private Image _shipImage;

        [Inject]
        private Localizer _localizer;
        [Inject]
        private BlueprintDatabase _blueprintDatabase;


        public virtual void SetShip(string shipId)
        {
            var blueprint = _blueprintDatabase.GetBlueprint(shipId);
            _shipName.text = _localizer.Convert("%SP_SHIP_REWARD%", shipId, blueprint.requiredLevel);
            ShipSpriteCache.LoadToImage(shipId, _shipImage);
        } 
    }
}
