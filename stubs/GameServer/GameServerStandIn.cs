// Stand-in for the game's backend server: an HttpListener on loopback that answers what ServerManager sends, keeping each player's profile in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using EngineStub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /*
     * Protocol. Every request is a form POST to <url>/<Endpoint>. ServerManager adds deviceId, configHash, version, and
     * once signed in playerId and sessionId (every endpoint but CheckVersion, Login and GetConfig needs a known
     * sessionId: else 401). Replies are JSON objects with "serverTime" (seconds since 1970); "profile" holds changed
     * values under Data.PlayerData's JSON keys; a refusal is {"success": false, "failureReason": text}; a purchase-style
     * reply has success, failureReason, hardCurrency, softCurrency (the new totals), hardUsed, softUsed.
     *   CheckVersion                      -> {}
     *   Login deviceId [playerId gameServiceType gameServiceId socialType socialToken conflictResolveCode]
     *                                     -> {authResult {state 0|1, firstMatchPlayer, conflictPlayer, conflictCode,
     *                                        actionOnSuccessCode}, playerId, sessionId, friends (after a social login)}
     *   GetConfig configHash              -> {hash, file}: the game's config text
     *   LoadProfile                       -> {profile, achievements, ships, timers, durabilities, leaderboard}
     *   UploadAchievements achievements   ; SendConversionData data ; Logout (the device forgets its player)
     *   SetNickname nickname gender       -> profile {nickname, gender}
     *   LoadShips / FetchTimers           -> {ships: [SlotData text per slot], timers {slot: seconds}, durabilities {slot: n}}
     *   UploadShip slot data battleReady  ; BuyShip blueprint slot useHard ; BuySlot ; TradeShip slot
     *   RepairShip slot [free=chest|ad]   -> + timers, durabilities ; UnlockTech tech hardOnly
     *   UpgradeShip slot upgrade          -> {newHardValue}
     *   FetchBattle slot practice reroll forAd free -> {enemy: SlotData text, rerollPrice}
     *   CashRewardForBattle slot replay   -> {softGain, hardGain, experienceGain, rating, enemyRating, canSellShip, sellOk,
     *                                        shipSellHardReward, shipEmptied, hardFromEmptying, cheater, error}
     *   FfaBattle                         -> {result: {xpReward, hardReward, ffaCD, destroyedByPlayer, replay}}
     *   LoadLeaderboard                   -> {leaderboard: [{rank, rating, name}]}
     *   GetRewardDailyQuest dailyId       -> {hardGain, softGain, experienceGain}
     *   TakeFreeBundle ; TakeFreeOffer id slot ; TakeReferredShip bundleId slot ; OpenChestFromBundle bundleId
     *   ValidatePurchase productId receipt
     *   RequestShipTrialsData ; TryShip / CancelShipTrial / ObtainTrialShip trialId slot
     *   CompleteCampaignMission campaignId missionId win slot -> {campaign}
     *   TakeCampaignReward campaignId rewardId -> {result {Campaign, Level, Experience, Soft, Hard}}
     *   UpdateStarterPacks deeplinkId     -> {success, starterPackDataResponses: [{bundleId, state, timeLeft, timeOfStart,
     *                                        chestOpened, chestTimeLeft, chestRestorationTimeLeft}]}
     * Prices and rewards come from the game's config (Resources/newModuleConfig-1-11.json beside the program): "ships",
     * "modules", "purchases", "shipTrials", "freeOffers", "starterPacks", "campaigns", "dailyQuest", "xpRequirements",
     * "freeBundle*", "rerollForAdLimit", "battle" (rewards, rating, reroll and FFA numbers); the server's own numbers
     * (newPlayer, slotPrices, rerollForAdCooldown) are its own (s_numbers).
     */

    /// <summary>
    /// The game server stand-in. The host or a test starts it at the local URL of the game's ServerUrl setting and
    /// stops it; its store lives in the folder it is given, so a restart keeps the players' progress. Its clock is the
    /// wall clock at start plus the engine stand-in's unscaled time since then, so cooldowns pass in the game's virtual
    /// time.
    /// </summary>
    public static partial class GameServerStandIn
    {
        private static readonly object s_lock = new object();
        private static HttpListener s_listener;
        private static Thread s_thread;
        private static string s_folder;
        private static JObject s_index;
        private static readonly Dictionary<string, JObject> s_players = new Dictionary<string, JObject>();
        private static readonly Dictionary<string, string> s_sessions = new Dictionary<string, string>();
        private static long s_startEpoch;
        private static double s_elapsed;
        private static float s_lastUnscaled;
        private static JObject s_config;
        private static string s_configText;
        private static DateTime s_configTime;
        private static readonly System.Random s_random = new System.Random();

        /// <summary>
        /// Starts answering at <paramref name="url"/> (e.g. "http://localhost:8888"), which must be a loopback address,
        /// with the store kept in <paramref name="folder"/>.
        /// </summary>
        public static void Start(string folder, string url)
        {
            var uri = new Uri(url);
            if (!uri.IsLoopback)
            {
                throw new ArgumentException("The server stand-in only listens on loopback, not " + url);
            }

            lock (s_lock)
            {
                Stop();
                s_folder = Path.GetFullPath(folder);
                Directory.CreateDirectory(Path.Combine(s_folder, "players"));
                var indexFile = Path.Combine(s_folder, "index.json");
                s_index = File.Exists(indexFile) ? JObject.Parse(File.ReadAllText(indexFile)) : new JObject();
                s_players.Clear();
                s_sessions.Clear();
                s_startEpoch = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                s_elapsed = 0;
                s_lastUnscaled = World.UnscaledTime;

                s_listener = new HttpListener();
                s_listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
                s_listener.Start();
                var listener = s_listener;
                s_thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "GameServerStandIn" };
                s_thread.Start();
            }
        }

        public static void Stop()
        {
            lock (s_lock)
            {
                if (s_listener == null)
                {
                    return;
                }
                s_listener.Close();
                s_listener = null;
                s_thread = null;
            }
        }

        /// <summary>
        /// Makes the server answer the device's next sign-in with a conflict (games-service account against device,
        /// code -1) between the device's player and a second player made here with these values; the player's choice
        /// (conflict resolve code 1 or 2) ends it. Returns the second player's id.
        /// </summary>
        public static string AddConflict(string deviceId, string nickname, int level, int softCurrency, int hardCurrency)
        {
            lock (s_lock)
            {
                if (DevicePlayer(deviceId) == null)
                {
                    Bind("devices", deviceId, NewPlayer());
                }
                var other = NewPlayer();
                other["nickname"] = nickname;
                other["level"] = level;
                other["softCurrency"] = softCurrency;
                other["hardCurrency"] = hardCurrency;
                Save(other);
                Bind("conflicts", deviceId, other);
                return (string) other["playerId"];
            }
        }

        // ---------------- HTTP ----------------

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status;
                string body;
                try
                {
                    lock (s_lock)
                    {
                        body = Handle(context.Request.Url.AbsolutePath.Trim('/'), ReadForm(context.Request), out status);
                    }
                }
                catch (Exception e)
                {
                    status = 500;
                    body = e.ToString();
                }

                try
                {
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away.
                }
            }
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>();
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                var key = WebUtility.UrlDecode(at < 0 ? pair : pair.Substring(0, at));
                form[key] = at < 0 ? "" : WebUtility.UrlDecode(pair.Substring(at + 1));
            }
            return form;
        }

        private static string Handle(string endpoint, Dictionary<string, string> form, out int status)
        {
            status = 200;
            JObject reply;
            switch (endpoint)
            {
                case "CheckVersion":
                    reply = new JObject();
                    break;
                case "Login":
                    reply = Login(form);
                    break;
                case "GetConfig":
                    Config();
                    return new JObject { ["hash"] = Hash(s_configText), ["file"] = s_configText }.ToString(Formatting.None);
                default:
                    Func<JObject, Dictionary<string, string>, JObject> handler;
                    if (!Handlers.TryGetValue(endpoint, out handler))
                    {
                        status = 404;
                        return "No endpoint " + endpoint;
                    }
                    string playerId;
                    string sessionId;
                    if (!form.TryGetValue("sessionId", out sessionId) || !s_sessions.TryGetValue(sessionId, out playerId))
                    {
                        status = 401;
                        return "Unknown session";
                    }
                    var player = Player(playerId);
                    reply = handler(player, form);
                    Save(player);
                    break;
            }
            reply["serverTime"] = Now;
            return reply.ToString(Formatting.None);
        }

        private static string Hash(string text)
        {
            using (var sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }

        // ---------------- clock ----------------

        /// <summary>
        /// Seconds since 1970, moving with the engine stand-in's unscaled time (a world reset starts that again at 0).
        /// </summary>
        private static long Now
        {
            get
            {
                var unscaled = World.UnscaledTime;
                s_elapsed += unscaled >= s_lastUnscaled ? unscaled - s_lastUnscaled : unscaled;
                s_lastUnscaled = unscaled;
                return s_startEpoch + (long) s_elapsed;
            }
        }

        // ---------------- config ----------------

        /// <summary>
        /// The game's config file from the program's folder, read again when it changes.
        /// </summary>
        private static JObject Config()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "newModuleConfig-1-11.json");
            var time = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
            if (s_config == null || time != s_configTime)
            {
                s_configText = File.Exists(file) ? File.ReadAllText(file) : "{}";
                s_config = JObject.Parse(s_configText);
                s_configTime = time;
            }
            return s_config;
        }

        private static JArray ConfigList(string key)
        {
            return Config()[key] as JArray ?? new JArray();
        }

        private static JObject ConfigEntry(string list, string idKey, string id)
        {
            return ConfigList(list).OfType<JObject>().FirstOrDefault(entry => (string) entry[idKey] == id);
        }

        /// <summary>
        /// The server's own numbers, which the game's config doesn't hold: what a new player starts with, the slots'
        /// prices, the cooldown of a reroll for an ad.
        /// </summary>
        private static readonly JObject s_numbers = JObject.Parse("""
            {
              "newPlayer": {"softCurrency": 5000, "hardCurrency": 100, "level": 1, "slots": 1, "techUnlocks": ["Ballistic1x1", "Reactor1x1", "Engine1x1", "Armor1x1"]},
              "slotPrices": [0, 0, 50, 100, 150, 200, 250, 300, 350, 400],
              "rerollForAdCooldown": 3600
            }
            """);

        private static int ServerNumber(string path)
        {
            return s_numbers.SelectToken(path).Value<int>();
        }

        // ---------------- store ----------------

        private static JObject Index(string key)
        {
            var map = s_index[key] as JObject;
            if (map == null)
            {
                s_index[key] = map = new JObject();
            }
            return map;
        }

        private static void Bind(string map, string key, JObject player)
        {
            Index(map)[key] = (string) player["playerId"];
            SaveIndex();
        }

        private static void SaveIndex()
        {
            File.WriteAllText(Path.Combine(s_folder, "index.json"), s_index.ToString());
        }

        private static JObject DevicePlayer(string deviceId)
        {
            return deviceId != null ? Player((string) Index("devices")[deviceId]) : null;
        }

        private static JObject Player(string playerId)
        {
            if (string.IsNullOrEmpty(playerId))
            {
                return null;
            }
            JObject player;
            if (s_players.TryGetValue(playerId, out player))
            {
                return player;
            }
            var file = Path.Combine(s_folder, "players", playerId + ".json");
            if (!File.Exists(file))
            {
                return null;
            }
            player = JObject.Parse(File.ReadAllText(file));
            s_players[playerId] = player;
            return player;
        }

        private static IEnumerable<JObject> AllPlayers()
        {
            return Directory.GetFiles(Path.Combine(s_folder, "players"), "*.json")
                .Select(file => Player(Path.GetFileNameWithoutExtension(file)))
                .Where(player => player != null);
        }

        private static void Save(JObject player)
        {
            File.WriteAllText(Path.Combine(s_folder, "players", (string) player["playerId"] + ".json"), player.ToString());
        }

        /// <summary>
        /// A new player: the "newPlayer" numbers, one empty slot, and the first mission of every
        /// campaign open.
        /// </summary>
        private static JObject NewPlayer()
        {
            var id = ((long?) s_index["nextPlayerId"] ?? 1);
            s_index["nextPlayerId"] = id + 1;
            SaveIndex();

            var player = new JObject
            {
                ["playerId"] = id.ToString(),
                ["nickname"] = "default",
                ["softCurrency"] = ServerNumber("newPlayer.softCurrency"),
                ["hardCurrency"] = ServerNumber("newPlayer.hardCurrency"),
                ["level"] = ServerNumber("newPlayer.level"),
                ["experience"] = 0,
                ["rating"] = 0,
                ["slots"] = new JArray(),
                ["techUnlocks"] = s_numbers.SelectToken("newPlayer.techUnlocks").DeepClone()
            };
            for (var i = 0; i < ServerNumber("newPlayer.slots"); i++)
            {
                ((JArray) player["slots"]).Add(EmptySlot(player));
            }
            s_players[id.ToString()] = player;
            Save(player);
            return player;
        }
    }
}
