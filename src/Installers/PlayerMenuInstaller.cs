/*
 * Registers the PlayerMenu and ShipyardUI components assigned in the Inspector as singletons,
 * under their interfaces and their own types.
 */
using UI;
using UnityEngine;

namespace Installers
{
    public class PlayerMenuInstaller : ExtendedInstaller
    {
        [SerializeField] private PlayerMenu _playerMenu;        
        [SerializeField] private UI.ShipyardUI _shipyardUi;

        public override void InstallBindings()
        {
            Bind(_playerMenu);
            Bind(_shipyardUi);
        }
    }
}
