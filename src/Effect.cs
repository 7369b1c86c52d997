/*
 * Pooled visual effect that can follow a transform each frame and deactivates itself when its
 * countdown lifetime runs out; ResetLifetime restarts the countdown from the serialized m_lifetime
 * whenever a pooled instance is reused.
 */
using UnityEngine;

public class Effect : MonoBehaviour
{
    public const float Z_DEPTH = 5f;

    [SerializeField]
    protected float m_lifetime;
    protected float m_currentLifetime;

    public Transform follow;

    /// <summary>
    /// Sets only the running countdown; the next ResetLifetime restores m_lifetime.
    /// </summary>
    public void SetLifetime(float time)
    {
        m_currentLifetime = time;
    }

    public void ResetLifetime()
    {
        m_currentLifetime = m_lifetime;
    }

    protected virtual void Update()
    {
        if (follow != null)
            transform.position = follow.transform.position;

        m_currentLifetime -= Time.deltaTime;
        if (m_currentLifetime <= 0f)
            gameObject.SetActive(false);
    }

    public virtual void Spawned()
    {
    }
}
