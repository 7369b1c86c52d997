/*
 * Replaces the travelling projectile with a full-length line from start to end that fades out over
 * its lifetime. The hit effect is spawned from the pool as soon as the end point is set. Update
 * repeats Effect's countdown itself rather than calling the ProjectileEffect movement.
 */
using UnityEngine;

public class LingeringProjectileEffect : ProjectileEffect
{
    private Effect m_hit;

    public override void Spawned()
    {
        base.Spawned();
        m_lineRenderer.SetPosition(1, m_startPosition);
        m_lineRenderer.SetPosition(0, m_endPosition);
    }

    protected override void SetEndPoint(Vector3 end)
    {
        base.SetEndPoint(end);

        // This can be null when the hit-effect pool is exhausted, which is why Update checks
        // m_hit.
        m_hit = EffectManager.Instance.Spawn(m_hitEffectPrefab, end);
    }

    protected override void Update()
    {
        if (follow != null)
            transform.position = follow.transform.position;

        m_currentLifetime -= Time.deltaTime;
        if (m_currentLifetime <= 0f)
            gameObject.SetActive(false);

        if (m_currentLifetime < m_lifetime - m_muzzleFlashStayDelay)
        {
            m_muzzleFlash.gameObject.SetActive(false);
        }

        // Alpha fades linearly. Example: lifetime 0.5 with 0.25 left gives alpha 0.5.
        float alpha = m_currentLifetime / m_lifetime;
        Color c = new Color(1,1,1, alpha);
        m_lineRenderer.startColor = c;
        m_lineRenderer.endColor = c;

        if(m_hit != null)
            m_hit.transform.position = m_endPosition;
        m_lineRenderer.enabled = m_currentLifetime > 0f;
    }
}
