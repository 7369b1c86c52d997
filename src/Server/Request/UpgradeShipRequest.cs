/*
 * Asks the server to upgrade the ship in a slot with a module index, then broadcasts a successful
 * ShipUpgradeEvent. The soft currency comes from local PlayerData. The hard currency comes from
 * the response's newHardValue when present, otherwise from PlayerData.
 */
namespace Server.Request
{
    using Data;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using Zenject;

    public class UpgradeShipRequest : BaseRequest
    {
        private const string NewHardValueResponseKey = "newHardValue";
        
        public override string UrlExtension => "UpgradeShip";
        
        [Inject]
        private readonly PlayerData _playerData;
        private readonly int _modIndex;

        public UpgradeShipRequest( int slot, int modIndex )
        {
            _modIndex = modIndex;
            Parameters["slot"] = slot.ToString();
            Parameters["upgrade"] = modIndex.ToString();
        }

        public override void OnComplete( string result )
        {
            var response = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
            
            // Convert.ToInt32 copes with the boxed long that Json.NET produces for integers in an
            // object dictionary.
            EventManager.Send(new ShipUpgradeEvent(_modIndex)
            {
                Success = true,
                NewSoftValue = _playerData.SoftCurrency,
                NewHardValue = response.ContainsKey(NewHardValueResponseKey)
                    ? Convert.ToInt32(response[NewHardValueResponseKey])
                    : _playerData.HardCurrency
            });
        }

        public override void OnError( string error ) { }
    }
}
