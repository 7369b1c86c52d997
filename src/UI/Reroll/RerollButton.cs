/*
 * Pays for a reroll of the loaded enemy ship. Each EnemyShipLoaded event sets the price and the
 * cost text. Update enables the button only while the player's hard currency covers that price. A
 * click disables the button and asks RerollManager for a reroll.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Reroll
{
    [RequireComponent(typeof(Button))]
    public class RerollButton : MonoBehaviour
    {
        [SerializeField] private Text _rerollCostText;
        
        private Button _button;
        
        [Inject] private Data.PlayerData _playerData;
        
        private int _rerollPrice;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(Reroll);
        }

        private void Start()
        {
            EventManager.Attach<EnemyShipLoaded>(OnEnemyShipLoaded);
        }

        private void Update()
        {
            // The price is 0 until the first event, so before then any currency amount of zero or
            // more enables the button.
            _button.interactable = Singleton<Data.PlayerData>.Instance.HardCurrency >= _rerollPrice;
        }

        private void OnDestroy()
        {
            EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);
        }

        private void OnEnemyShipLoaded(EnemyShipLoaded e)
        {
            _button.interactable = true;
            _rerollPrice = e.RerollPrice;
            _rerollCostText.text = e.RerollPrice.ToString();
        }


        private void Reroll()
        {
            _button.interactable = false;
            NonPersistentSingleton<RerollManager>.Instance.Reroll(false);
        }
    }
}
