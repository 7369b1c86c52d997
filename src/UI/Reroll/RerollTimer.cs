/*
 * Counts down before a battle starts. Each EnemyShipLoaded event resets the time to
 * RerollManager.CountDownAmount, or to zero in a practice match, and starts counting. Update
 * lowers the time and the progress image's fill, then calls StartBattle once the time reaches
 * zero. A RerollStarted event stops the count and refills the time.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Reroll
{
    public class RerollTimer : MonoBehaviour
    {
        [SerializeField] private Image _timerProgressImage;
        
        [Inject] private Data.PlayerData _playerData;
        
        private float _countDownTime;
        private bool _countingDown;

        private void Awake()
        {
            _timerProgressImage.fillAmount = 1f;
        }

        private void Start()
        {
            EventManager.Attach<EnemyShipLoaded>(OnEnemyShipLoaded);
            NonPersistentSingleton<RerollManager>.Instance.RerollStarted += OnRerollStarted;
        }

        private void OnRerollStarted()
        {
            // Stopping here means StartBattle cannot fire until the next EnemyShipLoaded restarts
            // the count.
            _countingDown = false;
            _countDownTime = NonPersistentSingleton<RerollManager>.Instance.CountDownAmount;
        }


        private void Update()
        {
            if (!_countingDown)
            {
                return;
            }
            _countDownTime -= Time.deltaTime;
            // For example, with CountDownAmount 10 and 2.5 seconds left, the fill is 0.25.
            _timerProgressImage.fillAmount = _countDownTime / NonPersistentSingleton<RerollManager>.Instance.CountDownAmount;
            
            // StartBattle is called once when the time reaches zero; a new enemy starts counting again.
            if (_countDownTime <= 0f)
            {
                _countingDown = false;
                NonPersistentSingleton<RerollManager>.Instance.StartBattle();
            }
        }
        private void OnDestroy()
        {
            EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);            
            var rerollManager = NonPersistentSingleton<RerollManager>.Instance;
            // RerollManager may already be gone during teardown, so the unsubscribe is guarded by
            // a null check.
            if (rerollManager != null)
                rerollManager.RerollStarted -= OnRerollStarted;
        }

        private void OnEnemyShipLoaded(EnemyShipLoaded e)
        {
            var isPractice = BehaviourSingleton<BattleManager>.Instance.IsPracticeMatch;
            
            // In a practice match the time starts at zero, so the next Update drops it below zero
            // and calls StartBattle at once.
            _countDownTime = isPractice 
                ? 0f
                : NonPersistentSingleton<RerollManager>.Instance.CountDownAmount;
            _countingDown = true;
        }
    }
}
