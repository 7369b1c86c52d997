/*
 * Samples the frame rate every frame into a 60-slot ring buffer and, every quarter second of
 * unscaled time, shows the current, average and minimum frame rates with one decimal. Awake
 * schedules its own GameObject for destruction.
 */
using UnityEngine;
using UnityEngine.UI;

public class FpsCounter : MonoBehaviour
{
	private const float Frequency = 0.25f;
	private const int FrameRange = 60;

    [SerializeField] private Text _currentFpsText;
    [SerializeField] private Text _averageFpsText;
    [SerializeField] private Text _minFpsText;

    private float _lastCountTime;
    private int _frames;
    
    float[] _fpsBuffer;
    int _fpsBufferIndex;
	float _minFps;
	float _avgFps;

	private void Awake() 
    {
        // this script for building purpose only
        Destroy(gameObject);
    }

    private void Start() {
        _lastCountTime = Time.unscaledTime;
        _frames = Time.frameCount;
        
        InitializeBuffer();
    }

    private void Update() 
    {
    	UpdateBuffer();

		if (Time.unscaledTime < _lastCountTime + Frequency)
			return;

		CalculateFps();
		
		// Frames counted over the elapsed window; for example, 15 frames in 0.25 s gives 60.
		var fps = (Time.frameCount - _frames) / (Time.unscaledTime - _lastCountTime);
        
        Display(_currentFpsText, fps);
        Display(_averageFpsText, _avgFps);
        Display(_minFpsText, _minFps);

        _lastCountTime = Time.unscaledTime;
        _frames = Time.frameCount;
    }

    void InitializeBuffer() 
    {
		_fpsBuffer = new float[FrameRange];
		_fpsBufferIndex = 0;
    }

    void UpdateBuffer() 
    {
		// The index wraps at 60, so each slot holds the rate of one of the last 60 frames.
		_fpsBuffer[_fpsBufferIndex++] = 1f / Time.unscaledDeltaTime;
		if (_fpsBufferIndex >= FrameRange) {
			_fpsBufferIndex = 0;
		}
    }

    void CalculateFps() 
    {
		float sum = 0f;
		float min = int.MaxValue;

		for (int i = 0; i < FrameRange; i++) {
			var fpsValue = _fpsBuffer[i];
			sum += fpsValue;
			if (fpsValue < min) {
				min = fpsValue;
			}
		}

        // Until 60 frames have been recorded, unwritten slots are zero: the minimum reads 0, and
        // after 30 frames at 60 fps the average is 30 * 60 / 60 = 30.
        _avgFps = sum / FrameRange;
        _minFps = min;
    }

    void Display(Text label, float fps) 
    {
		label.text = fps.ToString("F1");
    }
}
