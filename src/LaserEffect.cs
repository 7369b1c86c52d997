/*
 * Draws a flickering laser line between two points. It has a lazily created muzzle flash at the
 * start and a hit effect at the end. Both are made once as children and reused when the pooled
 * effect is spawned again. SetPoints sets the points, and each Update recomputes the flash
 * rotation and texture tiling. It also re-randomizes the alpha and, optionally, the width.
 */
using UnityEngine;

public class LaserEffect : Effect
{
    [SerializeField]
    private GameObject m_muzzleFlashPrefab;

    [SerializeField]
    private GameObject m_hitEffectPrefab;

    [SerializeField]
    float m_flickerMin;

    [SerializeField]
    float m_flickerMax;

    [SerializeField]
    private bool m_randomWidth;

    [SerializeField]
    private float m_minWidth;

    [SerializeField]
    private float m_maxWidth;

    [SerializeField]
    private bool m_randomizeSide;

    private GameObject m_muzzleFlash;
    private GameObject m_hitEffect;

    [SerializeField]
    LineRenderer m_lineRenderer;

    private Vector3 m_startPosition;
    private Vector3 m_endPosition;

    protected virtual void SetEndPoint(Vector3 end)
    {
        if (!m_hitEffect)
        {
            m_hitEffect = Instantiate(m_hitEffectPrefab);
            m_hitEffect.transform.parent = transform;
        }

        m_hitEffect.transform.position = end; 
        // This activates the muzzle flash, so SetStartPoint must have run first to create it, as
        // SetPoints does.
        m_muzzleFlash.gameObject.SetActive(true);
        m_endPosition = end;
    }

    protected virtual void SetStartPoint(Vector3 start)
    {
        transform.position = start;
        if (!m_muzzleFlash)
        {
            m_muzzleFlash = Instantiate(m_muzzleFlashPrefab);
            m_muzzleFlash.transform.parent = transform;
        }

        m_muzzleFlash.transform.position = start;
        m_muzzleFlash.gameObject.SetActive(true);

        m_startPosition = start;
    }

    void OnEnable()
    {
        // Collapses the line on reactivation, so a reused pooled laser does not draw its old
        // segment before new points arrive.
        m_lineRenderer.SetPosition(0, Vector3.zero);
        m_lineRenderer.SetPosition(1, Vector3.zero);
    }

    public void SetPoints(Vector3 start, Vector3 end)
    {
        //we need to make lasers in front of objects
        start.z = start.z - Z_DEPTH;
        end.z = end.z - Z_DEPTH;
        SetStartPoint(start);
        SetEndPoint(end);

        Vector3 dirs = (end - start).normalized;
        // Direction angle in degrees from +x. Subtracting 90 means a straight-up direction (0,1)
        // gives 90 − 90 = 0 rotation.
        float angle = Mathf.Atan2(dirs.y, dirs.x) * 180f / Mathf.PI;
        
        m_muzzleFlash.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
        m_startPosition = start;
    }

    protected override void Update()
    {
        base.Update();

        Vector3 dirs = (m_endPosition - m_startPosition).normalized;
        float angle = Mathf.Atan2(dirs.y, dirs.x) * 180f / Mathf.PI;


        if (m_muzzleFlash != null)
            m_muzzleFlash.transform.rotation = Quaternion.Euler(0, 0, angle - 90);

        float len = (m_endPosition - m_startPosition).magnitude;
        // Tiles the texture in proportion to the beam length. Example: length 80 gives tiling 2.
        m_lineRenderer.material.mainTextureScale = new Vector2(len / 40, 1);

        Color c = new Color(1, 1, 1, Random.Range(m_flickerMin, m_flickerMax));
        m_lineRenderer.startColor = c;
        m_lineRenderer.endColor = c;

        if (m_randomWidth)
        {
            float width = Random.Range(m_minWidth, m_maxWidth);
            // With m_randomizeSide, the width's sign flips on about half of the frames.
            if(m_randomizeSide && Random.value > 0.5f)
                width = -width;
            m_lineRenderer.startWidth = width;
            m_lineRenderer.endWidth = width;
        }

        if (m_hitEffect != null)
            m_hitEffect.transform.position = m_endPosition;

        // Index 1 holds the start and index 0 holds the end.
        m_lineRenderer.SetPosition(1, m_startPosition);
        m_lineRenderer.SetPosition(0, m_endPosition);
    }
}
