/*
 * A projectile streak of length m_projectileLength that slides from the start point to the end
 * point over the effect's lifetime. SetPoints stores the direction and travel distance, and then
 * Update positions the line each frame. The muzzle flash hides after m_muzzleFlashStayDelay. When
 * the lifetime ends, a pooled hit effect spawns at the streak's head unless hitSomething was set
 * false.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectileEffect : Effect
{
    [SerializeField]
    protected float m_projectileLength = 6f;

    [SerializeField]
    protected float m_muzzleFlashStayDelay = 0.1f;

    [SerializeField]
    protected GameObject m_muzzleFlashPrefab;

    [SerializeField]
    protected Effect m_hitEffectPrefab;

    protected GameObject m_muzzleFlash;
    protected GameObject m_hitEffect;

    [SerializeField]
    protected LineRenderer m_lineRenderer;

    protected Vector3 m_startPosition;
    protected Vector3 m_endPosition;
    protected Vector3 m_projectileVector;
    protected float m_totalLength;

    [SerializeField]
    private float m_pitchChange;

    private bool m_hitSomething = true;

    [SerializeField]
    private List<AudioClip> m_whizSounds;

    /// <summary>
    /// Defaults to true. Setting it false skips the hit effect when the lifetime ends.
    /// </summary>
    public bool hitSomething { get { return m_hitSomething; } set { m_hitSomething = value; } }

    [SerializeField]
    private bool m_playWhizAlways = false;

    public override void Spawned()
    {
        // The whiz sound plays on about 10% of spawns, or on every spawn with m_playWhizAlways.
        // The pitch is offset within ±m_pitchChange.
        if (Random.value < 0.1f || m_playWhizAlways)
            BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.AudioManager.Channel.SoundEffectsImpact, m_whizSounds, Random.Range(-m_pitchChange, m_pitchChange));
    }

    protected virtual void SetEndPoint(Vector3 end)
    {
        m_endPosition = end;
    }

    protected virtual void SetStartPoint(Vector3 start)
    {
        m_startPosition = start;
        transform.position = start;
        if (!m_muzzleFlash)
        {
            m_muzzleFlash = Instantiate(m_muzzleFlashPrefab);
            m_muzzleFlash.transform.parent = transform;
        }

        m_muzzleFlash.transform.position = start;
        m_muzzleFlash.gameObject.SetActive(true);
    }

    public void SetPoints(Vector3 start, Vector3 end)
    {
        //we need to make lasers in front of objects
        start.z = start.z - Z_DEPTH;
        end.z = end.z - Z_DEPTH;
        SetStartPoint(start);
        SetEndPoint(end);

        Vector3 dirs = (end - start).normalized;
        float angle = Mathf.Atan2(dirs.y, dirs.x) * 180f / Mathf.PI;
        m_muzzleFlash.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
        m_projectileVector = (end - start).normalized;
        // Distance the streak's tail travels, so its head stops exactly at end. Example: distance
        // 26 and length 6 give 20. A negative value hides the line in Update.
        m_totalLength = (end - start).magnitude - m_projectileLength;
        m_startPosition = start;
        m_endPosition = end;
    }

    protected override void Update()
    {
        base.Update();

        // Example: lifetime 0.5 with delay 0.1 hides the flash once less than 0.4 remains.
        if (m_currentLifetime < m_lifetime - m_muzzleFlashStayDelay)
        {
            m_muzzleFlash.gameObject.SetActive(false);
        }

        // Goes from 0 at spawn to 1 as the lifetime runs out. Example: ratio 0.5 with total 20 and
        // length 6 places the streak 10 to 16 units along.
        float ratio = 1f - m_currentLifetime / m_lifetime;

        Vector3 start = m_startPosition + (m_projectileVector * ratio * m_totalLength);
        Vector3 end = m_startPosition + (m_projectileVector * ratio * m_totalLength) + (m_projectileLength * m_projectileVector);

        m_lineRenderer.SetPosition(1, start);
        m_lineRenderer.SetPosition(0, end);

        m_lineRenderer.enabled = m_totalLength >= 0f;
        // The hit effect spawns at the streak's head and is rotated to face the travel direction;
        // the pool may return null.
        if(m_currentLifetime <= 0f && m_hitSomething)
        {
            Effect hitEffect = EffectManager.Instance.Spawn(m_hitEffectPrefab, end);
            if (hitEffect != null)
            {
                Vector3 dirs = (m_endPosition - m_startPosition).normalized;
                float angle = Mathf.Atan2(dirs.y, dirs.x) * 180f / Mathf.PI;
                hitEffect.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
            }
        }
    }
}
