/*
 * Forwards every IInput call to a provider that can be swapped, so callers keep one object while
 * the real input source changes.
 */
using UnityEngine;

namespace IO {
  public class InputAdapter : IInput {
    private IInput _provider;

    public InputAdapter(IInput provider)
      => SetProvider(provider);

    /// <summary>
    /// Unwraps a nested adapter and stores that adapter's current provider, so adapters never
    /// chain. Passing adapter B that wraps NativeInput stores the NativeInput, and later swaps on B
    /// do not reach this adapter.
    /// </summary>
    public void SetProvider(IInput provider) {
      if (provider is InputAdapter adapter)
        _provider = adapter._provider;
      else
        _provider = provider;
    }

    #region IInput

    public bool GetMouseButton(int button)
      => _provider.GetMouseButton(button);

    public bool GetMouseButtonDown(int button)
      => _provider.GetMouseButtonDown(button);

    public bool GetMouseButtonUp(int button)
      => _provider.GetMouseButtonUp(button);

    public Touch GetTouch(int index)
      => _provider.GetTouch(index);

    public int touchCount
      => _provider.touchCount;

    public Vector2 mousePosition
      => _provider.mousePosition;

    #endregion IInput
  }
}
