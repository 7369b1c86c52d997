/*
 * Shows how loss compares with gain as a red fill bar, an optional flashing effect and a text
 * label. UpdateMeter clamps the percentage, sets the bar colour, tweens the fill after a delay,
 * may start a flash loop and then writes the label. _prevLoss carries over between calls, so
 * flashing depends on whether loss changed since the last update.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PowerMeter : NonPersistentSingleton<PowerMeter>
{
    [SerializeField]
    private Transform
        _indicator;

    [SerializeField]
    private Image
        m_redBar;

    [SerializeField]
    private float
        m_tweenDuration,
        m_tweenDelay;

    [SerializeField]
    private Text
        m_text;

    private const float MaxFlashTime = 0.3f;
    private bool _flashing = false;
    private float _prevLoss = 0f;

    public void UpdateMeter(float gain, float loss, float percentage)
    {
        // A NaN percentage, such as one from 0/0, is shown as 0.
        float val = float.IsNaN(percentage) ? 0f : Mathf.Clamp01(percentage);

        // If either value is near zero, the bar stays grey and does not flash.
        if (Math.Abs(gain) < float.Epsilon || Math.Abs(loss) < float.Epsilon)
        {
            m_redBar.color = Color.gray;
            _flashing = false;
        }
        else
        {
            // Flashing starts only when loss has changed since the last call, so repeating the
            // same values does not start it again.
            if (gain < loss && Math.Abs(loss - _prevLoss) > float.Epsilon) // ratio over 100%
            {
                _flashing = true;
            }
            else
            {
                _flashing = false;
            }

            m_redBar.color = Color.red;
        }

        _prevLoss = loss;

        DOTween.Kill(m_redBar);

        // The fill is the inverse of the ratio, so a val of 0.25 fills 0.75 of the bar.
        m_redBar.DOFillAmount(Mathf.Clamp((1f - val), 0, 1), m_tweenDuration)
            .SetEase(Ease.InOutQuad)
            .SetDelay(m_tweenDelay)
            .Play();

        if (_flashing)
        {
            // Six yoyo loops of 0.3 s each make three fades toward alpha 0.1 over 1.8 s. Because
            // the loop count is even, the bar ends on opaque red.
            m_redBar.DOColor(new Color(1f,0,0,0.1f), MaxFlashTime)
            .SetEase(Ease.InOutQuad)
            .SetDelay(m_tweenDelay)
            .SetLoops(6, LoopType.Yoyo)
            .Play();
        }

        // For example, a val of 0.456 with loss 5 and gain 11 gives "46% (5/11)".
        string txt = String.Format("{0}% ({1}/{2})", Mathf.Round(val*100), loss, gain);
        if (m_text != null)
        {
            if (gain > 0 && loss > 0)
                m_text.text = txt;
            else if (gain > 0)
                m_text.text = "INF";
            else
                m_text.text = "0%"; 
        }
    }

    public float powerIndicatorRotation
    {
        set
        {
            // The angle is negated, so positive values turn the indicator clockwise.
            _indicator.rotation = Quaternion.Euler(0,0,-value);
        }
    }
}
