/*
 * Animates an engine's flare and streak sprites. Each frame their scale jitters by a random factor
 * in 0.8–1.2, multiplied by _additionScale, and their alpha is forced to 1. UpdateBurn tweens both
 * sprites toward the burn or normal color and sets the ramp direction that Update applies to
 * _additionScale.
 */
using System;
using JetBrains.Annotations;
using DG.Tweening;
using UnityEngine;

public class EngineAnimator : MonoBehaviour {


    #region Fields

    [UsedImplicitly] [SerializeField] private SpriteRenderer m_flareSpriteRenderer;

    [UsedImplicitly] [SerializeField] private SpriteRenderer m_streakSpriteRenderer;

    [UsedImplicitly] [SerializeField] private Vector3 m_originalFlareScale;

    [UsedImplicitly] [SerializeField] private Vector3 m_originalStreakScale;

    [UsedImplicitly] [SerializeField] private Color m_normalColor;

    [UsedImplicitly] [SerializeField] private Color m_burnColor;

    #endregion

    //--------------------------------------------------

    #region Private Method

    bool _rampScale = false;
    /// <summary>
    /// Extra scale multiplier kept in [1, 2]. It changes by one unit per second, so it takes one
    /// second to go from 1 to 2 while burning.
    /// </summary>
    float _additionScale = 1f;

    private void Update() {


        // The flare reuses one random value for x and y, so it scales evenly. The streak gets
        // separate x and y values further down. Example: original x 1, rand 1.1, _additionScale
        // 1.5 gives x 1.65.
        float rand = UnityEngine.Random.Range(0.8f, 1.2f);
        float randB = rand;

        _additionScale += (_rampScale) ? Time.deltaTime : -Time.deltaTime;
        _additionScale = Mathf.Clamp(_additionScale, 1f, 2f);

 

        Color spriteColor = m_flareSpriteRenderer.color;
        spriteColor.a = 1.0f;
        m_flareSpriteRenderer.color = spriteColor;
        // Resets the flare's world rotation every frame, so it stays upright however the parent
        // turns.
        m_flareSpriteRenderer.transform.rotation = Quaternion.identity;
        Vector3 localScale = m_flareSpriteRenderer.transform.localScale;
        localScale.x = m_originalFlareScale.x*rand*_additionScale;
        localScale.y = m_originalFlareScale.y*randB*_additionScale;
        m_flareSpriteRenderer.transform.localScale = localScale;

        rand = UnityEngine.Random.Range(0.8f, 1.2f);
        randB = UnityEngine.Random.Range(0.8f, 1.2f);
        localScale = m_streakSpriteRenderer.transform.localScale;
        localScale.x = m_originalStreakScale.x * rand*_additionScale;
        localScale.y = m_originalStreakScale.y * randB*_additionScale;
        m_streakSpriteRenderer.transform.localScale = localScale;

        // Alpha is set back to 1 every frame, whatever the color UpdateBurn has applied.
        spriteColor = m_streakSpriteRenderer.color;
        spriteColor.a = 1.0f;
        m_streakSpriteRenderer.color = spriteColor;
    }

    /// <summary>
    /// Both sprites get a new tween on every call. Burning uses a 0.3 s tween and normal uses 0.4
    /// s.
    /// </summary>
    public void UpdateBurn(bool isBurning)
    {
        if(isBurning)
        {
            m_streakSpriteRenderer.DOColor(m_burnColor, 0.3f).Play();
            m_flareSpriteRenderer.DOColor(m_burnColor, 0.3f).Play();
            _rampScale = true;
        }
        else
        {
            m_streakSpriteRenderer.DOColor(m_normalColor, 0.4f).Play();
            m_flareSpriteRenderer.DOColor(m_normalColor, 0.4f).Play();
            _rampScale = false;
        }
    }

    #endregion
}
