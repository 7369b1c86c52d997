/*
 * Coordinates several ad networks for one ad type. A request asks every network in Managers at
 * once, then chooses which ready network plays from CurrentPriority, the failures reported so far
 * and a 15.25-second countdown. Shared fields hold the caller's callbacks and the request state,
 * and each request path ends in PlayAd or OnFail, which report back through those callbacks. While
 * an ad plays, a pause and resume of the app starts a separate 15-second completion timer that can
 * end the ad as failed. SetDelayer must be called before any request, because each request resets
 * the pause state through the delayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UI.Popup;
using UnityEngine;

namespace Advertisement
{
    /// <summary>
    /// Subclasses must fill Managers, Priorities and CurrentPriority in their constructors, because
    /// the methods here read them without null checks.
    /// </summary>
    public abstract class AssistantAdManager
    {
        /// <summary>
        /// Once either flag is set, late request callbacks from other networks return early.
        /// RequestAd clears both flags.
        /// </summary>
        private bool _isRequestSuccess;
        private bool _isRequestTimedOut;
        /// <summary>
        /// Caller callbacks from the latest request. A new request overwrites them, so only the
        /// last caller is notified.
        /// </summary>
        private Action _onCompletionTimeout;
        private Action _onFailure;
        private Action _onSuccess;

        /// <summary>
        /// Request timeout tween. PlayAd, OnFail or a successful update kills it, and each new
        /// countdown replaces it.
        /// </summary>
        private Tween _requestCountdown;

        public void SetDelayer(Delayer delayer)
        {
            _delayer = delayer;
        }

        public abstract AdType Type { get; }

    #region Public Methods

        /// <summary>
        /// Rotates the priority queue. With [A, B, C] this request prefers A and leaves [B, C, A],
        /// so the next call prefers B. Dequeue throws on an empty queue, which happens when no
        /// network passed Init in a subclass that builds the queue from Managers.
        /// </summary>
        public void RequestCyclic(Action onSuccess = null, Action onFailure = null, Action onCompletionTimeout = null)
        {
            CurrentPriority = Priorities.Dequeue();
            Priorities.Enqueue(CurrentPriority);
            Request(onSuccess, onFailure, onCompletionTimeout, CurrentPriority);
        }

        /// <summary>
        /// Without a priority argument the Fyber network is preferred. Passing AdManagerType.None
        /// lets the first ready network play.
        /// </summary>
        public void Request(Action onSuccess = null, Action onFailure = null, Action onCompletionTimeout = null,
            AdManagerType priority = AdManagerType.Fyber)
        {
            RequestAd(Type, onSuccess, onFailure, onCompletionTimeout, priority);
        }

        /// <summary>
        /// Fills network caches ahead of time without playing anything and without the request
        /// countdown. It does nothing unless the coordinator is Idle.
        /// </summary>
        public void PreloadAd()
        {
            if (_currentState != State.Idle)
            {
                return;
            }

            // Collects the managers that are neither Ready nor already
            // Preloading, so each preload only asks networks that still need an ad.
            var managersToPreload =
                Managers.Where(x => x.Status != AdManagerStatus.Ready && x.Status != AdManagerStatus.Preloading)
                    .ToList();

            if (managersToPreload.Count <= 0)
            {
                return;
            }

            Log(string.Format("AdManager{0}: preloading ad", Type));
            // Blocks further preloads until the first network answers, either way.
            // OnPreloadingComplete then returns to Idle even if other networks are still loading.
            _currentState = State.Preloading;
            foreach (var manager in managersToPreload)
            {
                manager.RequestAd(Type,
                    managerType => OnPreloadingComplete(),
                    (managerType, error) => OnPreloadingComplete());
            }
        }

        /// <summary>
        /// Asks one named network and plays it as soon as it is ready. Unlike Request, it neither
        /// sets the Requesting state nor starts the countdown, so only that network's own callbacks
        /// end the request.
        /// </summary>
        public void RequestSpecificAd(AdManagerType managerType, Action onSuccess = null, Action onFailure = null,
            Action onCompletionTimeout = null)
        {
            // If no network has that type, the failure callback runs directly, with no popup and
            // no change of state.
            if (Managers.All(x => x.Type != managerType))
            {
                Log(string.Format("AdManager{0}: there is no {1}", Type, managerType));
                if (onFailure != null)
                {
                    onFailure();
                }
                return;
            }

            Log(string.Format("AdManager{0}: specific {1} request", Type, managerType));
            CreateLoadBar();

            _onSuccess = onSuccess;
            _onFailure = onFailure;
            _onCompletionTimeout = onCompletionTimeout;
            // Clears a completion timeout left from an earlier play, so the play results of this
            // request are not dropped.
            _completionTimeout = false;

            ResetPauseState();
            var specificManager = Managers.First(x => x.Type == managerType);
            specificManager.RequestAd(Type, OnRequestSpecificSuccess, OnRequestSpecificFailure);
        }

    #endregion

        private void CreateLoadBar()
        {
        }

        /// <summary>
        /// Resets the request state, starts the countdown and asks every network at once. The
        /// replies arrive in OnRequestSuccess and OnRequestFailure, which decide when to play.
        /// </summary>
        private void RequestAd(AdType adType, Action onSuccess = null, Action onFailure = null,
            Action onCompletionTimeout = null, AdManagerType priority = AdManagerType.Fyber)
        {
            Log(string.Format("AdManager{0}: requesting, priority {1}", Type, priority));
            _currentState = State.Requesting;
            CreateLoadBar();
            _onSuccess = onSuccess;
            _onFailure = onFailure;
            _onCompletionTimeout = onCompletionTimeout;
            _isRequestSuccess = false;
            _isRequestTimedOut = false;
            _completionTimeout = false;
            ResetPauseState();

            CurrentPriority = priority;

            StartRequestCountdown();

            foreach (var manager in Managers)
            {
                manager.RequestAd(adType, OnRequestSuccess, OnRequestFailure);
            }
        }

        /// <summary>
        /// A ready network plays at once if it is the preferred one, if no preference is set, or if
        /// every preferred network has failed; otherwise the coordinator keeps waiting. Example:
        /// with priority Fyber, a ready Chartboost is held until Fyber's failure reaches
        /// OnRequestFailure or the countdown expires.
        /// </summary>
        private void OnRequestSuccess(AdManagerType managerType)
        {
            Log(string.Format("AdManager{0}.OnRequestSuccess(): {1}", Type, managerType));
            if (_isRequestSuccess || _isRequestTimedOut) return;
            var isPrioritySuccess = managerType == CurrentPriority;
            var isAnyManager = CurrentPriority == AdManagerType.None;
            // A preferred network that is not in Managers (it failed to initialise) counts as failed.
            var isPriorityFailed = CurrentPriority != AdManagerType.None && Managers.Where(x => x.Type == CurrentPriority).All(x => x.Status == AdManagerStatus.Failed);
            if (isPrioritySuccess || isAnyManager || isPriorityFailed)
            {
                PlayAd(managerType);
            }
        }

        private void OnRequestSpecificSuccess(AdManagerType managerType)
        {
            PlayAd(managerType, string.Format("AdManager{0}: playing specific via {1}", Type, managerType));
        }

        /// <summary>
        /// A failure ends the request only when every network has failed. Otherwise it may hand off
        /// to a network that is already Ready.
        /// </summary>
        private void OnRequestFailure(AdManagerType managerType, AdError error)
        {
            Log(string.Format("AdManager{0}.OnRequestFailure(): {1}.{2}", Type, managerType, error));
            if (_isRequestSuccess || _isRequestTimedOut) return;
            if (Managers.All(x => x.Status == AdManagerStatus.Failed))
            {
                OnFail(error);
            }
            else
            {
                var isPriorityAny = CurrentPriority == AdManagerType.None &&
                                    Managers.Any(x => x.Status == AdManagerStatus.Ready);
                var isAllManagersDone =
                    Managers.All(
                        x => x.Status.EqualsAnyOf(AdManagerStatus.Ready, AdManagerStatus.Failed));
                var isCurrentSuccess = CurrentPriority == managerType &&
                                       Managers.Any(x => x.Status == AdManagerStatus.Ready);
                // In each of the three cases at least one network is Ready, so First finds one:
                // when no preference is set, when every network has answered without all failing,
                // or when the preferred network is the one that just failed.
                if (isPriorityAny || isAllManagersDone || isCurrentSuccess)
                {
                    var readyManager = Managers.First(x => x.Status == AdManagerStatus.Ready);
                    PlayAd(readyManager.Type);
                }
            }
        }

        /// <summary>
        /// The single place that starts playback. Setting _isRequestSuccess here stops the
        /// countdown and makes later request callbacks return early.
        /// </summary>
        private void PlayAd(AdManagerType adManagerType, string overrideMessage = null)
        {
            _requestCountdown.SafeKill();
            var managerToPlay = Managers.First(x => x.Type == adManagerType);
            _isRequestSuccess = true;
            _adStarted = true;
            _currentState = State.Playing;

            Log(overrideMessage ?? string.Format("AdManager{0}: playing via {1}", Type, managerToPlay.Type));
            managerToPlay.PlayAd(Type, OnPlaySuccess, OnPlayFailure);
        }

        private void OnRequestSpecificFailure(AdManagerType managerType, AdError error)
        {
            Log(string.Format("AdManager{0}.OnRequestSpecificFailure(): {1}.{2}", Type, managerType, error));
            OnFail(error);
        }

        /// <summary>
        /// Ignored after a completion timeout, because OnAdCompletionTimeout has already reported
        /// the ad as failed.
        /// </summary>
        private void OnPlaySuccess(AdManagerType managerType)
        {
            if (_completionTimeout)
            {
                return;
            }

            Log(string.Format("AdManager{0}: playing via {1} was successful", Type, managerType));
            _currentState = State.Idle;
            ResetPauseState();
            if(_barInstance != null)
            {
                UnityEngine.Object.Destroy(_barInstance);
            }
            if (_onSuccess != null)
            {
                _onSuccess();
            }
        }

        private void OnPlayFailure(AdManagerType managerType, AdError error)
        {
            if (_completionTimeout)
            {
                return;
            }
            OnFail(error);
        }

        /// <summary>
        /// The common end of every failed path. It returns to Idle, stops the countdown, shows a
        /// popup for non-interstitial types, clears the pause state and calls the caller's failure
        /// callback.
        /// </summary>
        private void OnFail(AdError error)
        {
            _currentState = State.Idle;
            _requestCountdown.SafeKill();

            if (Type != AdType.Interstitial)
            {
                string message;
                // Maps the error to a popup message key. Both timeouts share one key, an
                // interrupted video has its own, and every other error uses the not-available key.
                switch (error)
                {
                    case AdError.NoAd:
                        message = "%ADS_NOT_AVAILABLE%";
                        break;
                    case AdError.NativeError:
                        message = "%ADS_NOT_AVAILABLE%";
                        break;
                    case AdError.RequestTimeout:
                        message = "%ADS_TIMEOUT%";
                        break;
                    case AdError.CompletionTimeout:
                        message = "%ADS_TIMEOUT%";
                        break;
                    case AdError.VideoInterrupted:
                        message = "%ADS_INTERRUPTED%";
                        break;
                    default:
                        message = "%ADS_NOT_AVAILABLE%";
                        break;
                }
                PopupManager.Instance.ShowOkPopup("", message, "OK", null);
            }

            ResetPauseState();
            if(_barInstance != null)
            {
                UnityEngine.Object.Destroy(_barInstance);
            }
            if (_onFailure != null)
            {
                _onFailure();
            }
        }

        private void Log(string message)
        {
        }

        /// <summary>
        /// Runs a tween from 0 to 1 over 15.25 seconds. Its value is not used, only its per-frame
        /// update and its completion.
        /// </summary>
        private void StartRequestCountdown()
        {
            _requestCountdown.SafeKill();

            var requestDelay = 15;

            _requestCountdown = DOVirtual.Float(0, 1, requestDelay + 0.25f, OnRequestUpdate)
                .OnComplete(OnRequestTimedOut)
                .Play();
        }

        /// <summary>
        /// Stops the countdown early once a success has been recorded.
        /// </summary>
        private void OnRequestUpdate(float value)
        {
            if (_isRequestSuccess)
            {
                _requestCountdown.SafeKill();
            }
        }

        /// <summary>
        /// When the countdown expires, the first Ready network plays even if it is not the
        /// preferred one. With none ready, the request fails with RequestTimeout.
        /// </summary>
        private void OnRequestTimedOut()
        {
            _isRequestTimedOut = true;

            var manager = Managers.FirstOrDefault(x => x.Status == AdManagerStatus.Ready);
            if (manager != null)
            {
                PlayAd(manager.Type, string.Format("AdManager{0}: playing after timeout via {1}", Type, manager.Type));
            }
            else
            {
                OnFail(AdError.RequestTimeout);
            }

            // Networks still loading after the timeout are reset so they do not stay Preloading.
            // This runs after the play-or-fail decision.
            foreach (var item in Managers)
            {
                if (item.Status == AdManagerStatus.Preloading)
                {
                    Log(string.Format("AdManager{0}: {1} is timed out, resetting", Type, item.Type));
                    item.Reset();
                }
            }
        }

        /// <summary>
        /// Fires 15 seconds after the app resumes from a pause taken during playback. The flag is
        /// set first so the network's later success or failure is ignored; then the
        /// completion-timeout callback runs, before the failure callback from OnFail.
        /// </summary>
        private void OnAdCompletionTimeout()
        {
            Log(string.Format("AdManager{0}.OnAdCompletionTimeout(): {1}", Type, Time.timeSinceLevelLoad));
             _completionTimeout = true;
            if (_onCompletionTimeout != null)
            {
                _onCompletionTimeout();
            }
            OnFail(AdError.CompletionTimeout);
        }

        /// <summary>
        /// Clears the pause tracking and cancels any pending completion timer on the delayer, so a
        /// timer from an earlier play cannot fire during a new one.
        /// </summary>
        private void ResetPauseState()
        {
            _adStarted = false;
            _timeoutStarted = false;
            _appWasPaused = false;
            _delayer.CancelInvoke();
        }

        /// <summary>
        /// Each preloading network calls this on success or failure. Only the first call has an
        /// effect, since later ones find the state already Idle.
        /// </summary>
        private void OnPreloadingComplete()
        {
            if (_currentState == State.Preloading)
            {
                _currentState = State.Idle;
            }
        }

    #region Callbacks

    #region Pause

        private bool _adStarted;
        private bool _appWasPaused;
        private bool _timeoutStarted;
        private bool _completionTimeout;
        private GameObject _barInstance;
        private State _currentState = State.Idle;

        /// <summary>
        /// Tracks one pause-and-resume cycle during playback. A pause after the ad started marks
        /// the app as paused, and the next resume starts a 15-second timer for
        /// OnAdCompletionTimeout. Once that timer is started, further pause events are ignored
        /// until ResetPauseState.
        /// </summary>
        public void OnApplicationPause(bool pauseStatus)
        {
            if (_currentState != State.Playing)
            {
                return;
            }

            Log(string.Format("AdManager{0}.Pause0()", Type));

            if (_timeoutStarted)
            {
                return;
            }

            if (pauseStatus && _adStarted)
            {
                Log(string.Format("AdManager{0}.Pause1()", Type));
                _appWasPaused = true;
            }

            if (!pauseStatus && _appWasPaused)
            {
                float adCompletionTimeout = 15;
                Log(string.Format("AdManager{0}.Pause2(): {1} / {2}", Type, adCompletionTimeout, Time.timeSinceLevelLoad));
                _timeoutStarted = true;
                _delayer.CancelInvoke();
                _delayer.Invoke(OnAdCompletionTimeout, adCompletionTimeout);
            }
        }
        private Delayer _delayer;

    #endregion

    #endregion
        /// <summary>
        /// Networks that passed Init for this ad type, in the order given to the constructor.
        /// </summary>
        protected List<IAdManager> Managers;
        /// <summary>
        /// Preferred network for the current request. AdManagerType.None means any ready network
        /// may play.
        /// </summary>
        protected AdManagerType CurrentPriority;
        protected Queue<AdManagerType> Priorities;

        private enum State
        {
            Idle,
            Requesting,
            Preloading,
            Playing
        }
    }

    /// <summary>
    /// The queue holds only Fyber, so RequestCyclic always prefers that network for rewarded
    /// videos.
    /// </summary>
    public sealed class RewardedAssistantAdManager : AssistantAdManager
    {
        public RewardedAssistantAdManager(List<IAdManager> managers)
        {
            // Keeps only the networks whose Init succeeds for this ad type, and renames each after
            // its network and ad type.
            Managers = managers.Where(x => x.Init(Type)).ToList();
            foreach (var manager in Managers)
            {
                manager.Rename(string.Format("{0}AdManager ({1})", manager.Type, Type));
            }
            Priorities = new Queue<AdManagerType>();
            Priorities.Enqueue(AdManagerType.Fyber);
            CurrentPriority = AdManagerType.None;
        }

        public override AdType Type
        {
            get
            {
                return AdType.RewardedVideo;
            }
        }
    }
    /// <summary>
    /// The priority queue follows the order of the initialised networks, so RequestCyclic prefers
    /// each network in turn.
    /// </summary>
    public sealed class InterstitialAssistantAdManager : AssistantAdManager
    {
        public InterstitialAssistantAdManager(List<IAdManager> managers)
        {
            Managers = managers.Where(x => x.Init(Type)).ToList();
            foreach (var manager in Managers)
            {
                manager.Rename(string.Format("{0}AdManager ({1})", manager.Type, Type));
            }

            Priorities = new Queue<AdManagerType>(Managers.Select(x => x.Type));
            CurrentPriority = AdManagerType.None;
        }

        public override AdType Type
        {
            get
            {
                return AdType.Interstitial;
            }
        }
    }
    /// <summary>
    /// Uses the same rotation as the interstitial coordinator, applied to offer walls.
    /// </summary>
    public sealed class OfferWallAssistantAdManager : AssistantAdManager
    {
        public OfferWallAssistantAdManager(List<IAdManager> managers)
        {
            Managers = managers.Where(x => x.Init(Type)).ToList();
            foreach (var manager in Managers)
            {
                manager.Rename(string.Format("{0}AdManager ({1})", manager.Type, Type));
            }

            Priorities = new Queue<AdManagerType>(Managers.Select(x => x.Type));
            CurrentPriority = AdManagerType.None;
        }

        public override AdType Type
        {
            get
            {
                return AdType.OfferWall;
            }
        }
    }
}
