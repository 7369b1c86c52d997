/*
 * Draws a debug overlay of the test pointer: each frame while visible it reads the left-button
 * pointer data from TestInputModule and shows the current position, delta, cursor lock state and
 * the objects under press, enter and drag. When tracking is switched on, each frame's text is also
 * appended to a history of up to 60 entries, in which consecutive identical lines collapse into
 * one frame range. The canvas is a lazily created singleton loaded from Resources and kept across
 * scene loads.
 */
using System.Text;
using Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Environment = System.Environment;

namespace IntegrationTests
{
    using Utils;

    [UsedImplicitly]
    public class TestCanvas : MonoBehaviour
    {
        [SerializeField] private Text _currentPositionText;
        [SerializeField] private Text _trackPositionText;
        [SerializeField] private ScrollRect _trackPositionRect;
        [SerializeField] private Button _trackPositionButton;

        [SerializeField] private Text _currentPointerText;
        [SerializeField] private Text _trackPointerText;
        [SerializeField] private ScrollRect _trackPointerRect;
        [SerializeField] private Button _trackPointerButton;

        [SerializeField] private Canvas _canvas;
        [SerializeField] private CanvasGroup _canvasGroup;

        private const int FrameLimit = 60;

        /// <summary>
        /// Each track uses a pair of buffers pushed in lockstep, so index i of the frames buffer
        /// holds the frame span of line i.
        /// </summary>
        private readonly CircularBuffer<FrameData> _framesPosition = new CircularBuffer<FrameData>(FrameLimit);
        private readonly CircularBuffer<string> _linesPosition = new CircularBuffer<string>(FrameLimit);

        private readonly CircularBuffer<FrameData> _framesPointer = new CircularBuffer<FrameData>(FrameLimit);
        private readonly CircularBuffer<string> _linesPointer = new CircularBuffer<string>(FrameLimit);

        private bool _trackPosition;

        public bool TrackPosition
        {
            get { return _trackPosition; }
            set
            {
                if (_trackPosition != value)
                {
                    _trackPosition = value;
                    // The button label is rewritten only when the value changes, so setting the
                    // same value again does nothing.
                    _trackPositionButton.GetComponentInChildren<Text>().text = value ? "Untrack" : "Track";
                }
            }
        }

        private bool _trackPointer;

        public bool TrackPointer
        {
            get { return _trackPointer; }
            set
            {
                if (_trackPointer != value)
                {
                    _trackPointer = value;
                    _trackPointerButton.GetComponentInChildren<Text>().text = value ? "Untrack" : "Track";
                }
            }
        }

        private static TestCanvas _instance;

        public static TestCanvas Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The prefab must sit in a Resources folder under the name TestCanvas; the
                    // clone is renamed to that name and survives scene changes.
                    _instance = Instantiate(Resources.Load<TestCanvas>(nameof(TestCanvas)));
                    _instance.name = nameof(TestCanvas);
                    DontDestroyOnLoad(_instance);
                }

                return _instance;
            }
        }

        private bool IsVisible
        {
            get { return _canvas.enabled; }
            set
            {
                if (_canvas.enabled != value)
                {
                    _canvas.enabled = value;
                }
            }
        }

        public bool IsInteractable
        {
            // Controls only whether the canvas blocks raycasts, so a non-interactable overlay
            // stays visible but lets clicks reach the UI beneath it.
            get { return _canvasGroup.blocksRaycasts; }
            set { _canvasGroup.blocksRaycasts = value; }
        }

        private void Awake()
        {
            _trackPositionButton.onClick.AddListener(() => TrackPosition = !TrackPosition);
            _trackPointerButton.onClick.AddListener(() => TrackPointer = !TrackPointer);
        }

        public void Show()
        {
            IsVisible = true;
        }

        public void Hide()
        {
            IsVisible = false;
        }

        public void SwitchVisibility()
        {
            IsVisible = !IsVisible;
        }

        public void SwitchInteractable()
        {
            IsInteractable = !IsInteractable;
        }

        public void Clear()
        {
            // Only the displayed text is emptied; the buffers keep their entries, so the next
            // tracked frame redraws the earlier history.
            _trackPointerText.text = string.Empty;
            _trackPositionText.text = string.Empty;
        }

        private string GetPointer(PointerEventData data)
        {
            StringBuilder result = new StringBuilder();
            // Each line names the object the pointer event data reports as pressed, entered or
            // dragged.
            result.AppendLine("Press: " + data.pointerPress.GetNameSafe());
            result.AppendLine("Enter: " + data.pointerEnter.GetNameSafe());
            result.AppendLine("Drag: " + data.pointerDrag.GetNameSafe());
            result.Append("IsDragMod: " + NonPersistentSingleton<UI.ModuleUIHandler>.Instance.IsDraggingModule);
            return result.ToString();
        }

        private void Update()
        {
            // Returning while hidden also stops tracking, so hidden frames leave no entries in the
            // history.
            if (!IsVisible)
            {
                return;
            }

            PointerEventData state = TestInputModule.Instance.GetMouseState().buttonData;

            string chunk = $"delta: {state.delta}{Environment.NewLine}Pos {state.position}";

            if (TrackPosition)
            {
                AddFrameLine(chunk, _trackPositionText, _linesPosition, _framesPosition, _trackPositionRect);
            }

            _currentPositionText.text = $"{chunk}{Environment.NewLine}Cursor: {Cursor.lockState}";

            chunk = GetPointer(state);
            if (TrackPointer)
            {
                // The newline separates the multi-line pointer entries in the history; it is added
                // before comparison, so identical states still collapse into one entry.
                AddFrameLine(chunk + Environment.NewLine, _trackPointerText, _linesPointer, _framesPointer, _trackPointerRect);
            }

            _currentPointerText.text = chunk;

            if (TrackPointer || TrackPosition)
            {
                // Recomputes the layout now so content sizes match the text written this frame
                // rather than the next.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_canvas.GetComponent<RectTransform>());
            }
        }

        private void AddFrameLine(string input, Text outputText, CircularBuffer<string> lines, CircularBuffer<FrameData> frames, ScrollRect rect)
        {
            // Example: the same line at frames 100 through 103 extends one entry to [100-103]; a
            // different line at frame 104 pushes a new entry shown as [104].
            if (lines.Size > 0 && lines.Back() == input)
            {
                frames.Back().End = Time.frameCount;
            }
            else
            {
                int frame = Time.frameCount;
                frames.PushBack(new FrameData { Start = frame, End = frame });
                lines.PushBack(input);
            }

            // The whole history is rebuilt from both buffers on every call, one "span: line" row
            // per entry.
            var builder = new StringBuilder(frames.Size);
            for (var i = 0; i < frames.Size; i++)
            {
                builder.Append(frames[i]);
                builder.Append(": ");
                builder.AppendLine(lines[i]);
            }

            outputText.text = builder.ToString();
            // Zero is the bottom of the scroll range, so the view follows the newest entry.
            rect.verticalNormalizedPosition = 0;
        }

        private class FrameData
        {
            public int Start;
            public int End;


            public override string ToString()
            {
                if (Start != End)
                {
                    return $"[{Start}-{End}]";
                }
                else
                {
                    return $"[{Start}]";
                }
            }
        }
    }
}
