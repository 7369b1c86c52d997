/*
 * Manual debug component that logs button clicks, pointer down, up and click events, and the
 * per-frame left-button state read from TestInput, so simulated and real input can be compared in
 * the console. Holding left shift silences every log. Pressing space starts a simulated click at
 * the current mouse position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IntegrationTests
{
    using JetBrains.Annotations;

    [UsedImplicitly]
    public class TestTest : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Button _button;

        private TestInput _input;

        private void Awake()
        {
            _button.onClick.AddListener(OnClick);
            // The first TestInput found in the scene is cached once; Update relies on it being
            // present.
            _input = FindObjectOfType<TestInput>();
        }

        private void Clear()
        {
        }

        private void OnClick()
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                return;
            }

            Debug.LogWarning("Button click!");
        }

        private void Update()
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                return;
            }

            // These calls go through TestInput, so during a simulated click they report the mock
            // rather than the physical mouse.
            if (_input.GetMouseButton(0))
            {
                Debug.LogWarning("MouseButton");
            }

            if (_input.GetMouseButtonDown(0))
            {
                Debug.LogWarning("MouseButtonDown");
            }

            if (_input.GetMouseButtonUp(0))
            {
                Debug.LogWarning("MouseButtonUp");
            }

            if (Input.GetKeyDown(KeyCode.Space))
            {
                Debug.LogWarning("Space");
                // Input.mousePosition is a Vector3; its z is dropped on conversion to the Vector2
                // parameter.
                StartCoroutine(_input.ClickSimulation(Input.mousePosition));
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                return;
            }

            Debug.LogWarning("OnPointerClick");
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                return;
            }

            Debug.LogWarning("OnPointerDown");
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                return;
            }

            Debug.LogWarning("OnPointerUp");
        }
    }
}
