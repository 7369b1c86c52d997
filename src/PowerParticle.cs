/*
 * Moves a particle toward the power meter, rescaled by camera zoom, and destroys it on arrival.
 * Start fixes the target and a random rightward, downward velocity; each Update damps velocity,
 * accelerates each axis toward the target and moves.
 */
using UnityEngine;

public class PowerParticle : MonoBehaviour
{
    private Vector3 m_targetPos;
    [SerializeField] private float m_startVelocity;
    [SerializeField] private float m_acceleration;
    [SerializeField] private float m_velocityDampen;

    private Vector2 m_velocity;
    private float m_scaleMultiplier;

    // Start is called before the first frame update
    void Start()
    {
        // At orthographic size 11.18 the multiplier is 2, doubling the meter's position before the
        // camera offset is added.
        m_scaleMultiplier = Camera.main.orthographicSize / 5.59f;
        m_targetPos = NonPersistentSingleton<PowerMeter>.Instance.transform.position * m_scaleMultiplier + Camera.main.transform.position;
        // Keeps the particle's own depth so the distance check measures only x and y.
        m_targetPos.z = transform.position.z;
        m_velocity = new Vector2(Random.Range(0f, m_startVelocity), Random.Range(-m_startVelocity, 0f));
    }

    // Update is called once per frame
    void Update()
    {
        m_velocity *= m_velocityDampen;
        Vector3 pos = transform.position;
        if (pos.x < m_targetPos.x)
            m_velocity.x += m_acceleration * Time.deltaTime;
        else
            m_velocity.x -= m_acceleration * Time.deltaTime;

        if (pos.y < m_targetPos.y)
            m_velocity.y += m_acceleration * Time.deltaTime;
        else
            m_velocity.y -= m_acceleration * Time.deltaTime;
        transform.position += (Vector3)m_velocity * Time.deltaTime;
        if(Vector3.Distance(transform.position, m_targetPos) < 0.7f)
        {
            Destroy(gameObject);
        }
    }
}
