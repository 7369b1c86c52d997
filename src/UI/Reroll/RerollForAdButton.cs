/*
 * Lets the player reroll the opponent after watching a rewarded ad, limited by a counter and a
 * cooldown end time kept in player data. The label stays empty until the first enemy ship load.
 * After that the button either counts the cooldown down every frame or shows remaining uses out of
 * the configured limit.
 */
using System;
using System.Collections;
using Data;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI.Reroll {
  using UnityEngine;

  public class RerollForAdButton : MonoBehaviour {

    [SerializeField]
    private Text _counterText;

    private Button _button;

    private int RerollCount => _playerData.RerollForAdCount;

    private long AdCooldownEnd => _playerData.RerollForAdCooldownEnd;

    [Inject]
    private Settings _settings;

    [Inject]
    private Localizer _localizer;

    [Inject]
    private PlayerData _playerData;
    private void Awake() {
      _button = GetComponent<Button>();
      _button.onClick.AddListener(Reroll);
    }
    
    private void Start() {
      EventManager.Attach<EnemyShipLoaded>(OnEnemyShipLoaded);
      _counterText.text = "";
    }

    private void Refresh() {
      if (OnCooldown()) {
        // Remaining cooldown is end time minus server time, so the label shrinks as Countdown
        // calls this each frame.
        _counterText.text = StringUtil.TimeToString(AdCooldownEnd - PlayerData.Instance.ServerTime);
        _button.interactable = false;
      }
      else {
        var text = _localizer.Convert("%FREE_REROLL%");
        var total = _settings.RerollForAdLimit;
        // E.g. a limit of 5 with 2 used shows 3/5.
        _counterText.text = $"{text} {total - RerollCount}/{total}";
        _button.interactable = true;
      }
      
    }

    private void OnDestroy() {
      EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);
    }

    private void OnEnemyShipLoaded(EnemyShipLoaded e) {
      if (OnCooldown()) {
        StartCoroutine(Countdown());
      } else
        Refresh();
    }

    private IEnumerator Countdown() {
      while (OnCooldown()) {
        Refresh();
        yield return null;
      }
      Refresh();
    }

    private void Reroll() {
      _button.interactable = false;
      AdvertisingManager.Instance.ShowRewardedVideo((success) => {
        if (success) {
          RerollManager.Instance.Reroll(false, true, false);
        } else {
          // Only an unsuccessful ad re-enables the button here; a successful one leaves it
          // disabled until a later Refresh.
          _button.interactable = true;
        }
      });
      TrackerManager.Instance.SendEvent(TrackEventName.TE_RerollForVideo);
    }

    private bool OnCooldown() {
      return PlayerData.Instance.ServerTime < AdCooldownEnd;
    }
  }
}
