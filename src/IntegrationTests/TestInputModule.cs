/*
 * Standalone input module that registers itself as the static Instance and routes its input
 * through a TestInput on the same object, adding one if missing; GetMouseState exposes the
 * left-button pointer data it computes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace IntegrationTests
{
    public class TestInputModule : StandaloneInputModule
    {
        public static TestInputModule Instance { get; private set; }

        protected override void Awake()
        {
            Instance = this;
            base.Awake();

            TestInput input = GetComponent<TestInput>();
            if (input == null)
            {
                input = gameObject.AddComponent<TestInput>();
            }

            m_InputOverride = input;
        }

        public PointerInputModule.MouseButtonEventData GetMouseState()
        {
            return GetMousePointerEventData(0).GetButtonState(PointerEventData.InputButton.Left).eventData;
        }
    }
}
