/*
 * Drives a hand pointer for tutorials with one DOTween sequence in _sequence, either a looping
 * pulse at a point or a looping drag between two transforms. Every entry point kills the previous
 * sequence before building its own, so only one animation runs at a time. While _scalingSequence
 * is set, a pulse survives clicks and only EndScalingSequence hides it; otherwise any left click
 * kills the sequence and hides the pointer. Start must run before any entry point, because it
 * caches _transform and hides the object.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class HelpModuleDrag : NonPersistentSingleton<HelpModuleDrag> {

    [SerializeField]
    private Image m_image;

    [SerializeField]
    private Image m_imageRotate;

    private Sequence _sequence;

    private Transform _transform;

    /// <summary>
    /// While true, mouse clicks do not hide the hand; EndScalingSequence and DragPoints clear it.
    /// </summary>
    private bool _scalingSequence;
    private bool _playingDrag;
	// Use this for initialization
	void Start () {
        _transform = this.GetComponent<Transform>();
        this.gameObject.SetActive(false);
	}


    /// <summary>
    /// Scales from 1 to 0.5 in 0.8s and yoyos forever, so one full pulse takes 1.6s. Alpha is reset
    /// to opaque because a drag ends faded to 0.
    /// </summary>
    private void StartSequence(Vector3 pos) { 
        _scalingSequence = true;
        this.gameObject.SetActive(true);
        m_image.color = new Color(1f,1f,1f,1f);
        _sequence.SafeKill();
        _transform.position = pos;
        _transform.localScale = Vector3.one;
        _sequence = DOTween.Sequence()
        .Append(_transform.DOScale(0.5f, 0.8f)
        .SetEase(Ease.InOutQuad))
        .SetLoops(-1, LoopType.Yoyo).Play();
    }

    public void ScaleAtPosition(Vector3 pos, bool transfer = true) {
        if (transfer)
        {
            // Maps a point seen by the main camera to the same screen spot in the "UI Camera"
            // world.
            pos = TransferCoordinates(pos, "UI Camera");
        }
        m_imageRotate.transform.localRotation = Quaternion.identity;
        StartSequence(pos);
    }


    public void ScaleAtPositionCamera(Vector3 pos, bool transfer = true)
    {
        if (transfer)
        {
            // Same mapping, but onto the camera named "Camera".
            pos = TransferCoordinates(pos, "Camera");
        }
        m_imageRotate.transform.localRotation = Quaternion.identity;
        StartSequence(pos);
    }

    public void ScaleAtPositionRotateHead(Vector3 pos, bool transfer = true)
    {
        if (transfer)
        {
            pos = TransferCoordinates(pos, "Camera");
        }

        // ScaleAtPosition, ScaleAtPositionCamera and DragPoints turn it back.
        m_imageRotate.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180f));

        StartSequence(pos);
    }

    public void DragPoints(Transform start, Transform stop)
    {
        this.gameObject.SetActive(true);
        m_imageRotate.transform.localRotation = Quaternion.identity;
        // The start point is used as given, while only the stop point is mapped into UI camera
        // space.
        _transform.position = start.position;
        var stopPos = TransferCoordinates(stop.position, "UI Camera");
        DebugWrapper.Log("start");
        _playingDrag = true;
        // A drag ends any pulse, so clicks dismiss it, and kills the running drag or pulse first.
        _scalingSequence = false;
        _sequence.SafeKill();
        // Timeline so far: wait 1s, scale to 1.4 (0.1s), move to start (0.1s), fade in (0.4s), so
        // the duration is 1.6s.
        _sequence = DOTween.Sequence()
            .AppendInterval(1f)
            .Append(_transform.DOScale(1.4f, 0.1f))
            .Append(_transform.DOMove(start.position, 0.1f))
            .Append(m_image.DOFade(1f, 0.4f).SetEase(Ease.OutQuad));

        var appendTime = _sequence.Duration() ;

        // Inserting at duration minus 0.4 (1.2s) runs the shrink back to 1 during the fade-in. The
        // total then grows by 0.5 + 1.5 + 0.5 + 0.4 to 4.5s.
        _sequence.Insert(appendTime-0.4f, _transform.DOScale(1f, 0.4f).SetEase(Ease.OutQuad))
        .AppendInterval(0.5f)
        .Append(_transform.DOMove(stopPos, 1.5f)
        .SetEase(Ease.InOutQuad))
        .AppendInterval(0.5f)
        .Append(m_image.DOFade(0f, 0.4f).SetEase(Ease.InQuad));

        appendTime = _sequence.Duration();

        // Inserted at 4.1s, so the pointer grows to 1.4 during the final fade-out before the loop
        // restarts.
        _sequence.Insert(appendTime-0.4f, _transform.DOScale(1.4f, 0.4f)
        .SetEase(Ease.InQuad));

        _sequence.SetLoops(-1,LoopType.Restart).Play();
    }


    private void Update()
    {
        // Only drags and finished pulses are dismissed by a click; a pulse still running ignores
        // it.
        if(Input.GetMouseButtonDown(0)
            && !_scalingSequence)
        {
            DebugWrapper.Log("kill");
            _sequence.SafeKill();
            this.gameObject.SetActive(false);
            _playingDrag = false;
        }
    }

    public void EndScalingSequence() {
        if (_scalingSequence)
        {
            // Pauses rather than kills; the paused sequence is killed by the next entry point.
            _sequence.Pause();
            _scalingSequence = false;
            this.gameObject.SetActive(false);
        }
    }

    private Vector3 TransferCoordinates(Vector3 pos, string cameraName = "UI Camera") {
        // Looks the camera up by object name on every call.
        Camera uiCamera = GameObject.Find(cameraName).GetComponent<Camera>();
        Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
        return uiCamera.ScreenToWorldPoint(screenPos);
    }

    /// <summary>
    /// Only a click in Update clears this flag; EndScalingSequence leaves it unchanged.
    /// </summary>
    public bool IsPlaying() {
        return _playingDrag;
    }
}
