using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using com.playGenesis.VkUnityPlugin;
using Data;
using Data.StarterPack;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Server;
using Server.Request;
using UI;
using UI.Popup;
using UnityEngine;
using Utils.GamesService;
using Utils.Wrappers;
using Zenject;

/// <summary>
/// The client of the game server. Every call is a form POST to <c>ServerUrl.Current/&lt;endpoint&gt;</c> (see
/// <see cref="Send"/>); the replies are JSON objects. A reply may carry "serverTime" (the server's clock, seconds since
/// 1970) and "profile" (any of Data.PlayerData's JSON keys, applied over the player's data); a refused call answers
/// {"success": false, "failureReason": text}. The server stand-in in stubs/GameServer describes every endpoint.
/// </summary>
public class ServerManager : BehaviourSingleton<ServerManager>
{
    /// <summary>
    /// The FFA result, as FFABattle names it.
    /// </summary>
    public class FFADataTorlevik : global::FFADataTorlevik
    {
    }

    private const string DeviceKey = "device";
    private const string PlayerIdKey = "playerId";
    private const string LoginTypeKey = "loginType";
    private const string IntroShownKey = "IntroShown";

    /// <summary>
    /// On: the bundled config (Resources/newModuleConfig-1-11) is applied at start and at login, not the server's file.
    /// </summary>
    [SerializeField]
    private bool m_useLocalConfig = true;

    /// <summary>
    /// On: battles are not reported to the server (BattleManager gives a local, empty reward).
    /// </summary>
    [SerializeField]
    private bool m_useLocalEnemies = false;

    [SerializeField]
    private LoginConflictPopup m_loginConflictPopupPrefab;

    [SerializeField]
    private DailyCompletePopup m_dailyCompletePopupPrefab;

    [Inject]
    private DiContainer _container;

    private static readonly JsonSerializerSettings ReplaceSettings = new JsonSerializerSettings
    {
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    private readonly FBWrapper _fbWrapper = new FBWrapper();
    private string _configHash = "empty";
    private int _battleSlot;
    private bool _socialLoginPending;

    public bool UseLocalConfig
    {
        get { return m_useLocalConfig; }
    }

    public bool UseLocalEnemies
    {
        get { return m_useLocalEnemies; }
    }

    /// <summary>
    /// True from the login request until the config has been applied.
    /// </summary>
    public bool IsLoggingIn { get; set; }

    /// <summary>
    /// True from the login request until the player's profile is loaded (or the login fails).
    /// </summary>
    public bool LoginGoingOn { get; private set; }

    public bool LogoutIsGoingOn { get; private set; }

    public bool FfaBattleResultsReceived { get; private set; }

    public FFADataTorlevik FfaBattleResultData { get; private set; }

    /// <summary>
    /// The friends the server knows after a social login; null while the player is a guest.
    /// </summary>
    public List<FriendData> FriendData { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        // The bundled config stands for the settings asset's own values, which services read at their Initialize
        // (CampaignService builds its catalogue then), before the login applies it again.
        if (m_useLocalConfig && !m_isDestroyed)
        {
            ConfigLoader.ApplyConfig(Resources.Load<TextAsset>("newModuleConfig-1-11").text);
        }
    }

    // ---------------- requests ----------------

    /// <summary>
    /// Injects the request, adds the parameters that identify the player, and posts its form to its Url. The reply
    /// reaches OnComplete on the frame loop; a failed attempt is sent again up to the request's Retries, then OnError
    /// gets the error.
    /// </summary>
    public void Send(BaseRequest request)
    {
        _container.Inject(request);
        request.AddParameters(CommonParameters());
        Post(request, request.RetryCount);
    }

    private void Post(BaseRequest request, int retriesLeft)
    {
        var http = new HTTPRequest(new Uri(request.Url), HTTPMethods.Post, (original, response) =>
        {
            if (response != null && response.IsSuccess)
            {
                request.OnComplete(response.DataAsText);
                return;
            }

            if (retriesLeft > 0)
            {
                Post(request, retriesLeft - 1);
                return;
            }

            // 401 is the server's answer to a session it doesn't know.
            if (response != null && response.StatusCode == 401)
            {
                EventManager.Send(new InvalidSessionEvent());
            }
            request.OnError(response != null
                ? string.Format("{0} {1}", response.StatusCode, response.DataAsText)
                : original.Exception != null ? original.Exception.Message : original.State.ToString());
        });

        foreach (var parameter in request.GetParameters())
        {
            http.AddField(parameter.Key, parameter.Value);
        }
        http.Send();
    }

    private Dictionary<string, string> CommonParameters()
    {
        var parameters = new Dictionary<string, string>
        {
            { "deviceId", DeviceId },
            { "configHash", _configHash },
            { "version", Settings.Instance.applicationVersionHACK }
        };
        var playerId = PlayerPrefs.GetString(PlayerIdKey, null);
        if (!string.IsNullOrEmpty(playerId))
        {
            parameters["playerId"] = playerId;
        }
        if (!string.IsNullOrEmpty(PlayerData.Instance.SessionId))
        {
            parameters["sessionId"] = PlayerData.Instance.SessionId;
        }
        return parameters;
    }

    /// <summary>
    /// A call to any endpoint whose reply is a JSON object: the server's clock and profile values in it are applied
    /// before onReply runs; a refusal goes to onRefused (by default: the load popup closes and the reason is shown).
    /// </summary>
    private void Call(string endpoint, Dictionary<string, string> parameters, Action<JObject> onReply,
        Action<string> onRefused = null)
    {
        Send(new LegacyRequest(result =>
        {
            var reply = ApplyReply(result);
            if (reply.Value<bool?>("success") == false)
            {
                var reason = reply.Value<string>("failureReason");
                if (onRefused != null)
                {
                    onRefused(reason);
                }
                else
                {
                    ShowError(reason);
                }
                return;
            }
            onReply(reply);
        }, onRefused ?? ShowError, endpoint, parameters));
    }

    private JObject ApplyReply(string result)
    {
        var reply = JObject.Parse(result);
        var playerData = PlayerData.Instance;

        var serverTime = reply["serverTime"];
        if (serverTime != null)
        {
            playerData.ServerTime = serverTime.Value<long>();
        }

        var profile = reply["profile"] as JObject;
        if (profile != null)
        {
            // Chests are updated in place: the chest buttons keep the objects they were given.
            MergePurchases(profile["purchases"] as JObject, playerData.Purchases);
            MergeFreeOffers(profile["freeOffers"] as JObject, playerData.FreeOffers);
            profile.Remove("purchases");
            profile.Remove("freeOffers");
            JsonConvert.PopulateObject(profile.ToString(), playerData, ReplaceSettings);
            if (profile["shipTrials"] != null)
            {
                EventManager.Send(new ShipTrialDataEvent(playerData.ShipTrials));
            }
        }
        return reply;
    }

    private static void MergePurchases(JObject source, PurchasesData target)
    {
        if (source == null)
        {
            return;
        }
        target.ReferredShipBundleIds = source["referredShipBundleIds"].ToObject<List<string>>();
        MergeChests(source["chests"], target.Chests);
    }

    private static void MergeFreeOffers(JObject source, Data.FreeOffers.FreeOffersData target)
    {
        if (source == null)
        {
            return;
        }
        target.FreeOffers = source["freeOffers"].ToObject<List<Data.FreeOffers.FreeOfferData>>();
        MergeChests(source["chests"], target.Chests);
    }

    private static void MergeChests(JToken source, List<ChestData> target)
    {
        var chests = source.ToObject<List<ChestData>>();
        target.RemoveAll(chest => chests.All(c => c.BundleId != chest.BundleId));
        foreach (var chest in chests)
        {
            var existing = target.FirstOrDefault(c => c.BundleId == chest.BundleId);
            if (existing == null)
            {
                target.Add(chest);
                continue;
            }
            existing.TimeOfStart = chest.TimeOfStart;
            existing.LastOpenedTime = chest.LastOpenedTime;
            existing.FreeRepairsCountLeft = chest.FreeRepairsCountLeft;
            existing.FreeOpponentsAvoidLeft = chest.FreeOpponentsAvoidLeft;
        }
    }

    private void ShowError(string reason)
    {
        var popupManager = BehaviourSingleton<PopupManager>.Instance;
        popupManager.HideLoadPopup();
        popupManager.ShowOkPopup("%ERROR%", reason, "OK", null);
    }

    private static Dictionary<string, string> Fields(params object[] pairs)
    {
        var fields = new Dictionary<string, string>();
        for (var i = 0; i + 1 < pairs.Length; i += 2)
        {
            if (pairs[i + 1] != null)
            {
                fields[(string) pairs[i]] = Convert.ToString(pairs[i + 1], System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        return fields;
    }

    // ---------------- login ----------------

    private static string DeviceId
    {
        get
        {
            var device = PlayerPrefs.GetString(DeviceKey, null);
            if (string.IsNullOrEmpty(device))
            {
                device = SystemInfo.deviceUniqueIdentifier;
                PlayerPrefs.SetString(DeviceKey, device);
            }
            return device;
        }
    }

    /// <summary>
    /// Signs in with the device, the games-service account and the social account the player is logged in with.
    /// A conflict between them shows LoginConflictPopup, whose choice calls Login again with the resolve code
    /// (AuthResult.DeviceOrSocialResolveCode or GameServiceAccountResolveCode). Then the config and, through
    /// GetConfigRequest, the profile are loaded.
    /// </summary>
    public void Login(int conflictResolveCode = AuthResult.ConflictNotResolved)
    {
        IsLoggingIn = true;
        LoginGoingOn = true;
        // The scripts hold no intro screen, so signing in counts as having seen it and GetConfigRequest continues
        // to the profile.
        PlayerPrefs.SetInt(IntroShownKey, 1);

        var authParams = new AuthParams
        {
            DeviceId = DeviceId,
            PlayerId = PlayerPrefs.GetString(PlayerIdKey, null),
            ConflictResolveCode = conflictResolveCode
        };
        if (string.IsNullOrEmpty(authParams.PlayerId))
        {
            authParams.PlayerId = null;
        }

        var gamesService = GamesServiceManager.Instance;
        if (gamesService.IsLoggedIn())
        {
            authParams.GameServiceType = gamesService.Platform == GamesServicePlatform.GameCenter
                ? GameServiceType.GameCenter
                : GameServiceType.GooglePlayGames;
            authParams.GameServiceId = gamesService.GetUserId();
        }

        if (FB.IsLoggedIn)
        {
            authParams.SocialType = SocialType.Facebook;
            authParams.SocialToken = AccessToken.CurrentAccessToken.TokenString;
        }
        else if (VkApi.VkApiInstance.IsUserLoggedIn)
        {
            authParams.SocialType = SocialType.Vkontakte;
            authParams.SocialToken = VkApi.CurrentToken.access_token;
        }

        Send(new LegacyRequest(OnLogin, OnLoginError, "Login", authParams.ToDictionary()));
    }

    private void OnLogin(string result)
    {
        var reply = ApplyReply(result);
        var authResult = reply[AuthResult.AuthResultKey].ToObject<AuthResult>();

        if (authResult.AuthState == AuthResult.State.Conflict)
        {
            IsLoggingIn = false;
            LoginGoingOn = false;
            var popupManager = BehaviourSingleton<PopupManager>.Instance;
            popupManager.HideLoadPopup();
            popupManager.InstantiateCustom(m_loginConflictPopupPrefab).SetAuthResult(authResult);
            return;
        }

        PlayerPrefs.SetString(PlayerIdKey, reply.Value<string>("playerId"));
        PlayerData.Instance.SessionId = reply.Value<string>("sessionId");
        FriendData = reply["friends"] != null ? reply["friends"].ToObject<List<FriendData>>() : null;

        if (authResult.ActionOnSuccessCode == AuthResult.OnSuccessGameServiceLogout)
        {
            GamesServiceManager.Instance.Logout();
        }

        Send(new GetConfigRequest());
    }

    private void OnLoginError(string error)
    {
        IsLoggingIn = false;
        LoginGoingOn = false;
        LogoutIsGoingOn = false;
        EndSocialLogin(false);
        var popupManager = BehaviourSingleton<PopupManager>.Instance;
        popupManager.HideLoadPopup();
        popupManager.ShowOkPopup("%LOGIN_FAILED%", "%LOGIN_FAILED_MESSAGE%", "OK", () => Login());
    }

    public void SetConfigHash(string hash)
    {
        _configHash = hash;
    }

    /// <summary>
    /// Loads the player's profile: fills PlayerData, the ships, the leaderboard and the achievements (whose loading
    /// sends Achievements.AchievementsLoadedEvent, which resumes the tutorial), then sends LoginCompleted.
    /// </summary>
    public void ContinueLogin()
    {
        Send(new LegacyRequest(OnProfileLoaded, OnLoginError, "LoadProfile"));
    }

    private void OnProfileLoaded(string result)
    {
        var reply = ApplyReply(result);

        ApplyShips(reply);
        ApplyLeaderboard(reply);

        LoginGoingOn = false;
        LogoutIsGoingOn = false;
        // After the ships: their reload opens the player menu, and the tutorial may send the player to another
        // scene instead.
        BehaviourSingleton<Achievements>.Instance.Load(reply.Value<string>("achievements"));
        EventManager.Send(new LoginCompleted());
        EndSocialLogin(true);
    }

    /// <summary>
    /// Leaves the social account: this device starts again as a guest.
    /// </summary>
    public void Logout()
    {
        LogoutIsGoingOn = true;
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }
        if (VkApi.VkApiInstance.IsUserLoggedIn)
        {
            VkApi.VkApiInstance.Logout();
        }
        PlayerPrefs.SetInt(LoginTypeKey, (int) LoginType.Guest);
        Send(new LegacyRequest(result =>
        {
            PlayerPrefs.DeleteKey(PlayerIdKey);
            PlayerData.Instance.SessionId = null;
            Login();
        }, OnLoginError, "Logout"));
    }

    public void SetNickname(string nickname)
    {
        Call("SetNickname", Fields("nickname", nickname, "gender", (int) PlayerData.Instance.Gender), reply =>
        {
            BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
            if (FirstTimeFlow.Instance.GetCurrentState() == FirstTimeFlow.FlowState.Nickname)
            {
                FirstTimeFlow.Instance.SetState(FirstTimeFlow.FlowState.AfterFlow);
            }
            Doors.Instance.CloseAndChangeScene("PlayerMenu");
        });
    }

    // ---------------- social ----------------

    /// <summary>
    /// Readies the Facebook SDK without logging in.
    /// </summary>
    public void FBLightInit()
    {
        _fbWrapper.Init();
    }

    /// <summary>
    /// Logs in to Facebook, then signs in to the server with it. Ends with one SocialLoginEvent.
    /// </summary>
    public void FacebookLogin()
    {
        _fbWrapper.Init(() => FB.LogInWithReadPermissions(new List<string> { "public_profile" }, result =>
        {
            if (!FB.IsLoggedIn || result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                EventManager.Send(new SocialLoginEvent { Success = false, Canceled = result.Cancelled });
                return;
            }
            StartSocialLogin(LoginType.Facebook);
        }));
    }

    /// <summary>
    /// Logs in to VK, then signs in to the server with it. Ends with one SocialLoginEvent.
    /// </summary>
    public void VkLogin()
    {
        var vk = VkApi.VkApiInstance;
        Action onLoggedIn = null;
        Action<VKError> onDenied = null;
        onLoggedIn = () =>
        {
            vk.LoggedIn -= onLoggedIn;
            vk.AccessDenied -= onDenied;
            StartSocialLogin(LoginType.Vkontakte);
        };
        onDenied = error =>
        {
            vk.LoggedIn -= onLoggedIn;
            vk.AccessDenied -= onDenied;
            EventManager.Send(new SocialLoginEvent { Success = false });
        };
        vk.LoggedIn += onLoggedIn;
        vk.AccessDenied += onDenied;
        vk.Login();
    }

    private void StartSocialLogin(LoginType loginType)
    {
        PlayerPrefs.SetInt(LoginTypeKey, (int) loginType);
        _socialLoginPending = true;
        Login();
    }

    private void EndSocialLogin(bool success)
    {
        if (!_socialLoginPending)
        {
            return;
        }
        _socialLoginPending = false;
        EventManager.Send(new SocialLoginEvent { Success = success });
    }

    /// <summary>
    /// Shares the league reached on Facebook; only while logged in.
    /// </summary>
    public void ShareInFacebook(string caption, string imageUrl, string league)
    {
        if (!FB.IsLoggedIn)
        {
            return;
        }
        FB.ShareLink(new Uri(imageUrl), caption, league, new Uri(imageUrl));
    }

    // ---------------- ships ----------------

    /// <summary>
    /// Reloads the slots; ends with ShipsLoadedEvent (TimersLoadedEvent first, once the repair timers are set on the
    /// Shipyard).
    /// </summary>
    public void LoadShips()
    {
        Call("LoadShips", null, ApplyShips);
    }

    private void ApplyShips(JObject reply)
    {
        ApplyTimersAndSend(reply);
        EventManager.Send(new ShipsLoadedEvent { Ships = reply["ships"].ToObject<string[]>() });
    }

    private void ApplyTimers(JObject reply)
    {
        BehaviourSingleton<Shipyard>.Instance.SetTimerAndDurabilities(
            reply["timers"].ToObject<Dictionary<int, float>>(),
            reply["durabilities"].ToObject<Dictionary<int, int>>());
    }

    /// <summary>
    /// Stores a slot's SlotData JSON; a battle-ready ship may be matched against other players.
    /// </summary>
    public void UploadShip(string slotData, int slot, bool battleReady)
    {
        Call("UploadShip", Fields("slot", slot, "data", slotData, "battleReady", battleReady),
            reply => EventManager.Send(new ShipUploadCompleteEvent()));
    }

    /// <summary>
    /// Repair timers (seconds left) and durabilities of the slots; ends with TimersLoadedEvent (sets them on the
    /// Shipyard first).
    /// </summary>
    public void FetchTimers()
    {
        // The battle scene waits for the event to leave, so a failure sends it too, without timers.
        Call("FetchTimers", null, ApplyTimersAndSend, reason => EventManager.Send(new TimersLoadedEvent()));
    }

    /// <summary>
    /// Buys a ship of the blueprint into the slot (replacing what is there), for its soft or hard price; ends with
    /// ShipPurchaseEvent, whose handler applies the new currency values.
    /// </summary>
    public void BuyShip(string blueprintId, int slot, bool useHard)
    {
        CallPurchase<ShipPurchaseEvent>("BuyShip", Fields("blueprint", blueprintId, "slot", slot, "useHard", useHard));
    }

    /// <summary>
    /// Opens the next slot for its price; ends with ShipyardSlotPurchaseEvent (Shipyard applies it and reloads).
    /// </summary>
    public void BuySlot()
    {
        CallPurchase<ShipyardSlotPurchaseEvent>("BuySlot", null);
    }

    /// <summary>
    /// Ends the slot's repair at once for its price (what RepairTimer shows); ends with ShipRepairedEvent and
    /// TimersLoadedEvent.
    /// </summary>
    public void RepairShip(int slot)
    {
        CallPurchase<ShipRepairedEvent>("RepairShip", Fields("slot", slot), ApplyTimersAndSend);
    }

    /// <summary>
    /// Ends the slot's repair at once without a price: after a rewarded video, or for one of a chest's free
    /// repairs (useChest).
    /// </summary>
    public void RepairShipWithoutPrice(int slot, bool useChest)
    {
        CallPurchase<ShipRepairedEvent>("RepairShip", Fields("slot", slot, "free", useChest ? "chest" : "ad"), ApplyTimersAndSend);
    }

    private void ApplyTimersAndSend(JObject reply)
    {
        ApplyTimers(reply);
        EventManager.Send(new TimersLoadedEvent
        {
            Timers = reply["timers"].ToObject<Dictionary<int, float>>(),
            Durabilities = reply["durabilities"].ToObject<Dictionary<int, int>>()
        });
    }

    /// <summary>
    /// Gives the slot's ship back for its hard reward; ends with ShipSellEvent.
    /// </summary>
    public void TradeShip(int slot)
    {
        CallPurchase<ShipSellEvent>("TradeShip", Fields("slot", slot));
    }

    /// <summary>
    /// Buys the ship modification; ends with ShipUpgradeEvent (UpgradeShipRequest).
    /// </summary>
    public void UpgradeShip(int modIndex, int slot)
    {
        Send(new UpgradeShipRequest(slot, modIndex));
    }

    /// <summary>
    /// Buys a module's tech in the black market; ends with TechPurchaseEvent.
    /// </summary>
    public void UnlockTech(string moduleName, bool hardOnly)
    {
        CallPurchase<TechPurchaseEvent>("UnlockTech", Fields("tech", moduleName, "hardOnly", hardOnly));
    }

    /// <summary>
    /// A call whose answer, granted or refused, is a purchase event with the player's new currency values.
    /// </summary>
    private void CallPurchase<T>(string endpoint, Dictionary<string, string> parameters, Action<JObject> onSuccess = null)
        where T : PurchaseEvent, new()
    {
        Send(new LegacyRequest(result =>
        {
            var reply = ApplyReply(result);
            var success = reply.Value<bool>("success");
            if (success && onSuccess != null)
            {
                onSuccess(reply);
            }
            EventManager.Send(new T
            {
                Success = success,
                FailureReason = reply.Value<string>("failureReason"),
                NewHardValue = reply.Value<int>("hardCurrency"),
                NewSoftValue = reply.Value<int>("softCurrency"),
                HardUsed = reply.Value<int>("hardUsed"),
                SoftUsed = reply.Value<int>("softUsed")
            });
        }, error =>
        {
            var playerData = PlayerData.Instance;
            EventManager.Send(new T
            {
                Success = false,
                FailureReason = error,
                NewHardValue = playerData.HardCurrency,
                NewSoftValue = playerData.SoftCurrency
            });
        }, endpoint, parameters));
    }

    // ---------------- battles ----------------

    /// <summary>
    /// Asks for an opponent for the slot's ship; ends with EnemyShipLoaded. A reroll costs its hard price, unless it
    /// is paid with a rewarded video (forAd) or a chest's free opponent skip (free).
    /// </summary>
    public void FetchBattle(int slot, bool isPractice, bool isReroll, Action<string> onError, bool forAd = false,
        bool free = false)
    {
        Call("FetchBattle", Fields("slot", slot, "practice", isPractice, "reroll", isReroll, "forAd", forAd, "free", free),
            reply =>
            {
                _battleSlot = slot;
                EventManager.Send(new EnemyShipLoaded
                {
                    EnemyJson = reply.Value<string>("enemy"),
                    RerollPrice = reply.Value<int>("rerollPrice")
                });
            },
            reason =>
            {
                ShowError(reason);
                if (onError != null)
                {
                    onError(reason);
                }
            });
    }

    /// <summary>
    /// Reports the battle (BattleRecorder's replay) of the last fetched opponent; ends with BattleRewardEvent.
    /// </summary>
    public void CashRewardForBattle(string replay)
    {
        Call("CashRewardForBattle", Fields("slot", _battleSlot, "replay", replay), reply =>
        {
            EventManager.Send(new BattleRewardEvent
            {
                SoftGain = reply.Value<int>("softGain"),
                HardGain = reply.Value<int>("hardGain"),
                ExperienceGain = reply.Value<long>("experienceGain"),
                Rating = reply.Value<int>("rating"),
                EnemyRating = reply.Value<int>("enemyRating"),
                CanSellShip = reply.Value<bool>("canSellShip"),
                SellOk = reply.Value<bool>("sellOk"),
                ShipSellHardReward = reply.Value<int>("shipSellHardReward"),
                ShipEmptied = reply.Value<bool>("shipEmptied"),
                HardFromEmptying = reply.Value<int>("hardFromEmptying"),
                Cheater = reply.Value<bool>("cheater"),
                Error = reply.Value<bool>("error")
            });
        }, reason => EventManager.Send(new BattleRewardEvent { Rating = PlayerData.Instance.Rating, Error = true }));
    }

    /// <summary>
    /// Starts an FFA battle with the player's FFA ships; FfaBattleResultsReceived turns true when the server's
    /// result is in FfaBattleResultData (FFABattle replays it and adds its rewards). A refusal is shown, then
    /// onRefused runs.
    /// </summary>
    public void StartFfaBattle(Action onRefused)
    {
        FfaBattleResultsReceived = false;
        FfaBattleResultData = null;
        Call("FfaBattle", null, reply =>
        {
            FfaBattleResultData = reply["result"].ToObject<FFADataTorlevik>();
            FfaBattleResultsReceived = true;
        }, reason =>
        {
            ShowError(reason);
            onRefused();
        });
    }

    /// <summary>
    /// The best players by rating; ends with LeaderboardLoadedEvent.
    /// </summary>
    public void LoadLeaderboard()
    {
        Call("LoadLeaderboard", null, ApplyLeaderboard);
    }

    private void ApplyLeaderboard(JObject reply)
    {
        PlayerData.Instance.Leaderboard = reply["leaderboard"].ToObject<List<LeaderBoardItem>>();
        EventManager.Send(new LeaderboardLoadedEvent { Leaderboard = PlayerData.Instance.Leaderboard });
    }

    // ---------------- rewards ----------------

    /// <summary>
    /// Claims a daily quest's reward ("0": all of the day's quests): shows it in DailyCompletePopup, then applies it.
    /// </summary>
    public void GetRewardDailyQuest(string dailyId, Action onDone = null)
    {
        Send(new LegacyRequest(result =>
        {
            var reply = JObject.Parse(result);
            if (!reply.Value<bool>("success"))
            {
                ApplyReply(result);
                ShowError(reply.Value<string>("failureReason"));
                return;
            }
            // The popup's counter animates from the experience the player has before the reward, so the reply's
            // totals are applied after it starts.
            BehaviourSingleton<PopupManager>.Instance.InstantiateCustom(m_dailyCompletePopupPrefab)
                .SetRewards(reply.Value<int>("hardGain"), reply.Value<int>("softGain"), reply.Value<long>("experienceGain"));
            ApplyReply(result);
            if (onDone != null)
            {
                onDone();
            }
        }, ShowError, "GetRewardDailyQuest", Fields("dailyId", dailyId)));
    }

    /// <summary>
    /// Takes the free bundle once its cooldown has passed; then sends FreeBundleTakenEvent.
    /// </summary>
    public void TakeFreeBundle(Action onSuccess)
    {
        Call("TakeFreeBundle", null, reply =>
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
            EventManager.Send(new Events.FreeBundleTakenEvent());
        });
    }

    /// <summary>
    /// Takes a free offer's gifts; a ship goes into the slot.
    /// </summary>
    public void TakeFreeOffer(string id, int slot, Action onSuccess)
    {
        Call("TakeFreeOffer", Fields("id", id, "slot", slot), reply => OnShipsGiven(reply, onSuccess));
    }

    /// <summary>
    /// Takes the ship owed from a bought bundle into the current slot.
    /// </summary>
    public void TakeReferredShip(string bundleId, Action onSuccess)
    {
        // Outside the shipyard the server takes the first free slot.
        var shipyardUi = NonPersistentSingleton<ShipyardUI>.Instance;
        Call("TakeReferredShip", Fields("bundleId", bundleId, "slot", shipyardUi != null ? shipyardUi.CurrentSlot : -1),
            reply => OnShipsGiven(reply, onSuccess));
    }

    private void OnShipsGiven(JObject reply, Action onSuccess)
    {
        if (onSuccess != null)
        {
            onSuccess();
        }
        if (reply["ships"] != null)
        {
            ApplyShips(reply);
        }
    }

    /// <summary>
    /// Opens a bundle's or free offer's chest: its currencies, free repairs and free opponent skips.
    /// </summary>
    public void OpenChestFromBundle(string bundleId, Action onSuccess)
    {
        Call("OpenChestFromBundle", Fields("bundleId", bundleId), reply =>
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
        });
    }

    /// <summary>
    /// Has the server check a paid store purchase and credit it; onResult(success, failureReason) runs once the
    /// player's data holds the new values.
    /// </summary>
    public void ValidatePurchase(string productId, string receipt, Action<bool, string> onResult)
    {
        Send(new LegacyRequest(result =>
        {
            var reply = ApplyReply(result);
            if (reply["ships"] != null)
            {
                ApplyShips(reply);
            }
            onResult(reply.Value<bool>("success"), reply.Value<string>("failureReason"));
        }, error => onResult(false, error), "ValidatePurchase", Fields("productId", productId, "receipt", receipt)));
    }

    // ---------------- ship trials ----------------

    /// <summary>
    /// The player's ship trials; ends with ShipTrialDataEvent.
    /// </summary>
    public void RequestShipTrialsData()
    {
        Call("RequestShipTrialsData", null, reply => { });
    }

    /// <summary>
    /// Puts the trial's ship into the slot for its battles.
    /// </summary>
    public void TryShip(string trialId, int slot)
    {
        CallTrial("TryShip", Fields("trialId", trialId, "slot", slot));
    }

    /// <summary>
    /// Gives the trial ship in the slot back; the slot gets what it held before.
    /// </summary>
    public void CancelShipTrial(string trialId, int slot)
    {
        CallTrial("CancelShipTrial", Fields("trialId", trialId, "slot", slot));
    }

    /// <summary>
    /// Keeps the trial ship in the slot after its purchase was validated.
    /// </summary>
    public void ObtainTrialShip(string trialId, int slot)
    {
        CallTrial("ObtainTrialShip", Fields("trialId", trialId, "slot", slot));
    }

    private void CallTrial(string endpoint, Dictionary<string, string> parameters)
    {
        Call(endpoint, parameters, reply =>
        {
            BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
            ApplyShips(reply);
        });
    }

    // ---------------- campaigns ----------------

    /// <summary>
    /// Reports a campaign battle; onDone gets the campaign's new progress.
    /// </summary>
    public void CompleteCampaignMission(string campaignId, string missionId, bool win, int slot,
        Action<Campaign.Data.CampaignData> onDone)
    {
        Call("CompleteCampaignMission", Fields("campaignId", campaignId, "missionId", missionId, "win", win, "slot", slot),
            reply => onDone(reply["campaign"].ToObject<Campaign.Data.CampaignData>()));
    }

    /// <summary>
    /// Takes a campaign's reward hex; onDone gets the player's new totals and the campaign's progress.
    /// </summary>
    public void TakeCampaignReward(string campaignId, string rewardId, Action<Campaign.TakeCampaignRewardResult> onDone)
    {
        Call("TakeCampaignReward", Fields("campaignId", campaignId, "rewardId", rewardId), reply =>
        {
            // The client marks the hex itself and then checks the campaign's completion (Campaign.OnRewardClick).
            onDone(reply["result"].ToObject<Campaign.TakeCampaignRewardResult>());
        });
    }
}
