using UnityEngine;

/// <summary>
/// The battle camera: keeps the ships it is given (the two main ships) in view, moving and zooming smoothly as they
/// fly and dropping the ones that are destroyed.
/// </summary>
[RequireComponent(typeof(Camera))]
public class BattleCameraController : NonPersistentSingleton<BattleCameraController>
{
    [SerializeField]
    private float m_margin = 1.2f;

    /// <summary>
    /// World units kept around each ship's centre, so a hull is not cut at the edge.
    /// </summary>
    [SerializeField]
    private float m_shipPadding = 10f;

    [SerializeField]
    private float m_minSize = 20f;

    /// <summary>
    /// Share of the remaining way covered per second.
    /// </summary>
    [SerializeField]
    private float m_followSpeed = 3f;

    private Ship[] m_ships = new Ship[0];
    private Camera m_camera;

    protected override void Awake()
    {
        base.Awake();
        m_camera = GetComponent<Camera>();
    }

    public void SetShips(Ship[] ships)
    {
        m_ships = ships ?? new Ship[0];
        // The first framing is immediate; later ones follow smoothly.
        Frame(1f);
    }

    private void LateUpdate()
    {
        Frame(Mathf.Clamp01(m_followSpeed * Time.deltaTime));
    }

    private void Frame(float amount)
    {
        bool any = false;
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;
        foreach (var ship in m_ships)
        {
            if (ship == null)
                continue;
            Vector2 p = ship.transform.position;
            if (!any)
            {
                min = p;
                max = p;
                any = true;
            }
            min = Vector2.Min(min, p);
            max = Vector2.Max(max, p);
        }
        if (!any)
            return;

        min -= Vector2.one * m_shipPadding;
        max += Vector2.one * m_shipPadding;
        Vector2 centre = (min + max) / 2f;
        float aspect = (float)Screen.width / Screen.height;
        float size = Mathf.Max((max.y - min.y) / 2f, (max.x - min.x) / 2f / aspect) * m_margin;
        size = Mathf.Max(size, m_minSize);

        var position = transform.position;
        transform.position = Vector3.Lerp(position, new Vector3(centre.x, centre.y, position.z), amount);
        m_camera.orthographicSize = Mathf.Lerp(m_camera.orthographicSize, size, amount);
    }
}
