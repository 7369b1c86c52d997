/*
 * Fits a RectTransform to the device safe area, with the option of stretching it to the top or
 * bottom screen edge, and can draw border panels over the cut-off strips. Offsets are applied one
 * frame after each enable. They are converted from screen pixels to canvas units by the canvas
 * scale factor.
 */
using UnityEngine;
using System.Collections;

namespace UI
{
    [RequireComponent(typeof(RectTransform))]
    public class SafeArea : MonoBehaviour
    {
        [SerializeField]
        bool _useBorder;

        [SerializeField]
        private GameObject _border;

        [SerializeField]
        RectTransform _top, _bot, _left, _right, _side;

        [Header("Ignore")]
        [SerializeField]
        bool _ignoreTop, _ignoreBot;

        RectTransform _rectTransform;
        Canvas         _canvas;
        int            _tempWidth;
        int            _tempHeight;

        void Awake()
        {
            _canvas = GetComponentInParent<Canvas>();
            _rectTransform = GetComponent<RectTransform>();
            Debug.LogWarning(string.Format("SafeArea: {0} / Screen: {1}x{2}", GetSafeArea(), Screen.width, Screen.height));
        }

        void OnEnable()
        {
            StartCoroutine(DelayedSetOffsets());
        }

        IEnumerator DelayedSetOffsets()
        {
            yield return null;
            SetOffsets();
        }

        void SetOffsets()
        {
            var screenRect = GetSafeArea();
            var screenSize = new Vector2(Screen.width, Screen.height);
            var scaleFactor = _canvas.scaleFactor;
            // Example: a 1125x2436 screen whose safe area starts at (0,102) with size 1125x2202,
            // at scale factor 3, gives offsetMin (0,34) and offsetMax (0,44).
            var offsetMin = screenRect.position / scaleFactor;
            var offsetMax = (screenSize - screenRect.max) / scaleFactor;

            _rectTransform.offsetMin = offsetMin;
            // offsetMax is negated because Unity measures it from the top-right anchor, so a
            // positive inset must pull that corner inward.
            _rectTransform.offsetMax = -offsetMax;
            if (_border != null)
            {
                _border.gameObject.SetActive(_useBorder);
                SetBorders(offsetMin, offsetMax);
            }
        }

        private void SetBorders(Vector2 minOffset, Vector2 maxOffset)
        {
            // Each border panel shows only when its side has an inset and is sized to that inset.
            // The side panel spans between the bottom and top insets.
            _bot.gameObject.SetActive(minOffset.y > 0);
            _bot.SetOffsetMaxY(minOffset.y);

            _top.gameObject.SetActive(maxOffset.y > 0);
            _top.SetOffsetMinY(-maxOffset.y);

            _side.SetOffsetMaxY(-maxOffset.y);
            _side.SetOffsetMinY(minOffset.y);

            _left.gameObject.SetActive(minOffset.x > 0);
            _left.SetOffsetMaxX(minOffset.x);

            _right.gameObject.SetActive(maxOffset.x > 0);
            _right.SetOffsetMinX(-maxOffset.x);
        }

        Rect GetSafeArea()
        {
            var safeArea = Screen.safeArea;

            if (_ignoreTop)
            {
                // Ignoring a side stretches the safe rect to that screen edge, so the inset there
                // becomes zero.
                safeArea.yMax = Screen.height;
            }
            if (_ignoreBot)
            {
                safeArea.yMin = 0;
            }

            return safeArea;
        }
    }
}
