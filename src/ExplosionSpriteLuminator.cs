/*
 * Brightens a sprite's alpha when explosions occur and fades it back every frame. Each
 * ExplosionOccurredEvent adds radius times m_explosionRadiusMultiplier, capped at m_maxAlpha.
 * Update subtracts m_vanishSpeed per second, down to m_baseAlpha.
 */
using UnityEngine;
using DG.Tweening;

public class ExplosionSpriteLuminator : MonoBehaviour
{
    [SerializeField] SpriteRenderer m_spriteRenderer;
    [SerializeField] private float m_explosionRadiusMultiplier;
    [SerializeField] private float m_vanishSpeed;
    [SerializeField] private float m_maxAlpha;

    private float m_alpha = 0f;

    [SerializeField] private float m_baseAlpha = 0f;

    private void Start()
    {
        EventManager.Attach<ExplosionOccurredEvent>(OnExplosionOccurred);
    }

    private void OnDestroy()
    {
        // Detaching removes this handler from the static delegate, so later events do not call a
        // destroyed component.
        EventManager.Detach<ExplosionOccurredEvent>(OnExplosionOccurred);
    }

    private void OnExplosionOccurred(ExplosionOccurredEvent e)
    {
        // Example: radius 2 and multiplier 0.1 add 0.2 alpha.
        m_alpha += e.explosionRadius * m_explosionRadiusMultiplier;
        m_alpha = Mathf.Min(m_alpha, m_maxAlpha);
    }

    private void Update()
    {
        m_alpha -= Time.deltaTime*m_vanishSpeed;
        m_alpha = Mathf.Max(m_alpha, m_baseAlpha);
        var c = m_spriteRenderer.color;
        c.a = m_alpha;
        m_spriteRenderer.color = c;
    }
}
