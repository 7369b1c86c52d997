/*
 * Implements IInput by passing each call straight to Unity's static Input class, giving the live
 * mouse and touch state.
 */
using UnityEngine;

namespace IO {
  public class NativeInput : IInput {
    public bool GetMouseButton(int button)
      => Input.GetMouseButton(button);

    public bool GetMouseButtonDown(int button)
      => Input.GetMouseButtonDown(button);

    public bool GetMouseButtonUp(int button)
      => Input.GetMouseButtonUp(button);

    public int touchCount
      => Input.touchCount;

    public Touch GetTouch(int index)
      => Input.GetTouch(index);

    public Vector2 mousePosition
      => Input.mousePosition;
  }
}
