/*
 * Waits for Unity's remote settings to report an update, up to a timeout in seconds, then
 * completes the operation either way.
 */
using System.Collections;
using UnityEngine;
using Utils;

namespace Operations {
  public class LoadRemoteSettingsOperation : AbstractOperation {
    [SerializeField] private int _timeout = 15;

    private bool _initialized;

    #region MonoBehaviour

    /// <summary>
    /// Subscribes in Awake, before the operation starts, so an update that arrives early still sets
    /// the flag.
    /// </summary>
    private void Awake()
      => RemoteSettings.Updated += OnSettingsUpdated;

    private void OnDestroy()
      => RemoteSettings.Updated -= OnSettingsUpdated;

    private void OnSettingsUpdated() =>
      _initialized = true;

    #endregion

    protected override void StartOperationInternal()
    {
      if (_initialized)
      {
        CompleteOperation();
        return;
      }

      StartCoroutine(CheckCoroutine());
    }

    private IEnumerator CheckCoroutine()
    {
      // Uses real time since startup, so the time scale does not stretch the wait. With a timeout
      // of 15 started at 3.0 s, the wait gives up after 18.0 s.
      var deadline = Time.realtimeSinceStartup + _timeout;
      yield return new WaitUntil(() => _initialized || deadline < Time.realtimeSinceStartup);
      CompleteOperation();
    }
  }
}
