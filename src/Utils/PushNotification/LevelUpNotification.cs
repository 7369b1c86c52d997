/*
 * Schedules one local notification a set time after the player first reaches a chosen level in
 * this session. Init and Deinit add and remove the level-change handler, which records the
 * realtime of the level-up; ProcessNotifications turns that moment into the seconds still to wait,
 * or returns nothing if the level-up has not happened.
 */
using Data;
using Services;
using UnityEngine;
using Zenject;

namespace Utils.PushNotification
{
    public class LevelUpNotification : PushNotificationBase
    {
        [SerializeField] private string _message;
        [SerializeField] private string _actionName;
        [SerializeField] private int _level;
        [SerializeField] private int _time;
        
        [Inject] private PlayerData _player;
        [Inject] private ITimeService _timeService;
        [Inject] private ServerManager _serverManager;

        /// <summary>
        /// Null until the target level is reached; it is not reset afterwards.
        /// </summary>
        private float? _levelUpTime;

        public override void Init()
        {
            base.Init();
            
            _player.PlayerLevelChanged += OnPlayerLevelChanged;
        }

        public override void Deinit()
        {
            base.Deinit();
            
            _player.PlayerLevelChanged -= OnPlayerLevelChanged;
        }

        protected override NotificationData[] ProcessNotifications()
        {
            if (_levelUpTime == null)
            {
                return new NotificationData[0];
            }

            // Remaining delay: a level-up at 100 s, a _time of 3600 and now at 400 s give 3300,
            // truncated to int below.
            float time = _levelUpTime.Value - _timeService.RealtimeSinceStartup + _time;
            
            return new[]
            {
                new NotificationData(id, GetLocalizedTextString(_message), _actionName, (int)time),
            };
        }

        private void OnPlayerLevelChanged()
        {
            // Level changes during login are ignored, so the level loaded at login does not count
            // as a level-up.
            if (_player.PlayerLevel == _level && !_serverManager.LoginGoingOn)
            {
                _levelUpTime = _timeService.RealtimeSinceStartup;
            }
        }

        public override void DrawInspector()
        {
        }
    }
}
