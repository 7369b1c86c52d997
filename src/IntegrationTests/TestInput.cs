/*
 * Serves simulated touch input to the UI: as a BaseInput override it reports one fake touch, and
 * left mouse button state derived from it, while a mock is active, and otherwise passes calls to
 * native input unless IgnoreNativeInput is set. ClickSimulation and DragDropSimulation are
 * coroutines that move the mock through Began, Moved and Ended phases one frame apart and then
 * release it.
 */
using System.Collections;
using DG.Tweening;
using IO;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IntegrationTests
{
    public class TestInput : BaseInput, IInput
    {
        public static TestInput Instance { get; private set; }
        public bool IgnoreNativeInput { get; set; }

        /// <summary>
        /// The single mocked touch; its Use flag decides, in each override below, whether the mock
        /// or the native input answers.
        /// </summary>
        private readonly TouchMockData _mockTouch = new TouchMockData();

        private class MockData<T>
        {
            protected T Value;

            public T GetValue()
            {
                return Value;
            }

            public bool Use { get; private set; }

            public virtual void Release()
            {
                Use = false;
            }

            protected void Mock()
            {
                Use = true;
            }

            public void Mock(T value)
            {
                Value = value;
                Mock();
            }

            protected MockData()
            {
            }

            public MockData(T value)
            {
                Value = value;
            }
        }

        private class TouchMockData : MockData<Touch>
        {
            public void Mock(TouchPhase phase)
            {
                // Only the phase changes; the position stays where the last positional mock left
                // it, with zero delta.
                Value.deltaPosition = Vector2.zero;
                Value.phase = phase;
                Value.radius = 1;

                Mock();
            }

            public void Mock(Vector2 position, TouchPhase phase)
            {
                // Delta is zero on the first mock after a release; while the touch is active it is
                // the move since the last mock.
                if (!Use)
                {
                    Value.deltaPosition = Vector2.zero;
                }
                else
                {
                    Value.deltaPosition = position - Value.position;
                }

                Value.position = position;
                Value.rawPosition = position;
                Value.phase = phase;

                Mock();
            }

            public override void Release()
            {
                Value.phase = TouchPhase.Ended;
                base.Release();
            }

            public bool IsDownThisFrame()
            {
                return Value.phase == TouchPhase.Began;
            }

            public bool IsUpThisFrame()
            {
                return Value.phase == TouchPhase.Canceled || Value.phase == TouchPhase.Ended;
            }

            public Vector2 Position => Value.position;
        }

        protected override void Awake()
        {
            Instance = this;
            base.Awake();
        }

        public IEnumerator DragDropSimulation(Vector2 from, Vector2 to, float time, bool isSpeedBased)
        {
            _mockTouch.Mock(from, TouchPhase.Began);
            yield return null;
            // The tween starts from the current mock position, which equals from, and mocks a
            // Moved touch on each update until it reaches to; with isSpeedBased, time is read as a
            // speed instead of a duration.
            yield return DOTween.To(() => _mockTouch.Position, x => _mockTouch.Mock(x, TouchPhase.Moved), to, time).SetSpeedBased(isSpeedBased).SetEase(Ease.Linear).Play().WaitForCompletion();
            _mockTouch.Mock(TouchPhase.Ended);
            yield return null;
            // Release comes one frame after Ended so that frame reports the button going up before
            // the mock stops answering.
            Release();
        }

        public IEnumerator ClickSimulation(Vector2 pos)
        {
            // Example: frame one reports GetMouseButtonDown and GetMouseButton true; frame two
            // reports GetMouseButtonUp true and GetMouseButton false; after Release the calls fall
            // back to native input, or false while it is ignored.
            _mockTouch.Mock(pos, TouchPhase.Began);
            yield return null;
            _mockTouch.Mock(TouchPhase.Ended);
            yield return null;
            Release();
        }

        public void Release()
        {
            _mockTouch.Release();
        }


        /// <summary>
        /// While mocked exactly one touch is reported; with no mock and native input ignored, none.
        /// </summary>
        public override int touchCount => _mockTouch.Use ? 1 : (IgnoreNativeInput ? 0 : base.touchCount);

        public override bool touchSupported => _mockTouch.Use || base.touchSupported;

        public override bool mousePresent => !_mockTouch.Use && base.mousePresent;

        public override Touch GetTouch(int index)
        {
            if (!_mockTouch.Use)
            {
                return base.GetTouch(index);
            }

            return _mockTouch.GetValue();
        }

        public override bool GetMouseButton(int button)
        {
            // Only button 0 is mocked; other buttons go to native input or read false.
            if (button == 0 && _mockTouch.Use)
            {
                return !_mockTouch.IsUpThisFrame();
            }

            return IgnoreNativeInput ? false : base.GetMouseButton(button);
        }

        public override bool GetMouseButtonDown(int button)
        {
            if (button == 0 && _mockTouch.Use)
            {
                return _mockTouch.IsDownThisFrame();
            }

            return IgnoreNativeInput ? false : base.GetMouseButtonDown(button);
        }

        public override bool GetMouseButtonUp(int button)
        {
            if (button == 0 && _mockTouch.Use)
            {
                return _mockTouch.IsUpThisFrame();
            }

            return IgnoreNativeInput ? false : base.GetMouseButtonUp(button);
        }

        /// <summary>
        /// With native input ignored this returns the mock position even when no mock is active,
        /// which is Vector2.zero until the first positional mock.
        /// </summary>
        public override Vector2 mousePosition => (IgnoreNativeInput || _mockTouch.Use) ? _mockTouch.Position : base.mousePosition;
    }
}
