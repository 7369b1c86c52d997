using Advertisement;
using Campaign;
using com.playGenesis.VkUnityPlugin;
using Data;
using FreeOffers;
using Purchases;
using Services;
using SpecialOffers;
using UI.Popup;
using UnityEngine;
using Utils.GamesService;
using Utils.Localization;

namespace Installers
{
    /// <summary>
    /// The game-wide bindings (the ProjectContext's installer): the persistent singletons that the first scene holds,
    /// the settings and data objects, and the services that the screens [Inject].
    /// </summary>
    public class ProjectInstaller : ExtendedInstaller
    {
        /// <summary>
        /// The first scene's persistent objects (LoadShipyard), which live for the whole game.
        /// </summary>
        [SerializeField] private Localizer _localizer;
        [SerializeField] private PopupManager _popupManager;
        [SerializeField] private ServerManager _serverManager;
        [SerializeField] private Shipyard _shipyard;
        [SerializeField] private BattleManager _battleManager;
        [SerializeField] private Biller _biller;

        public override void InstallBindings()
        {
            Bind(CustomScriptableObject<Settings>.Instance);
            Bind(Singleton<PlayerData>.Instance);
            Bind(CustomScriptableObject<BlueprintDatabase>.Instance);
            Bind(Resources.Load<ImageFactory>("ImageFactory"));
            Bind(VkApi.VkApiInstance);

            Bind(_localizer);
            Bind(_popupManager);
            Bind(_serverManager);
            Bind(_shipyard);
            Bind(_battleManager);
            Bind(_biller);

            Bind<GamesServiceController>();
            Bind<TimeService>();
            Bind<ShipService>();
            Bind<SpecialOfferService>();
            Bind<StarterPackService>();
            Bind<PurchasesService>();
            Bind<FreeOffersService>();
            Bind<ShipTrialService>();
            Bind<CampaignService>();
            Bind<PromoPlacements>();
            Bind<PlacementService>();
            BindMono<PlacementMonitor>();
            BindMono<Utils.TimerUpdater>();
        }
    }
}
