/*
 * Keeps a pool of inactive effect instances for each prefab in m_poolList, keyed by the prefab's
 * index there. Awake pre-instantiates m_poolCounts[i] copies of each prefab. Spawn reactivates the
 * first inactive copy. SpawnProjectile and SpawnExplosion run Spawn and then add projectile point
 * setup or an explosion event. Effects deactivate themselves when their lifetime ends, which
 * returns them to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectManager : NonPersistentSingleton<EffectManager>
{
    [SerializeField]
    private List<Effect> m_poolList;

    [SerializeField]
    private List<int> m_poolCounts;

    private Dictionary<int, List<Effect>> m_pool = new Dictionary<int, List<Effect>>();

    protected override void Awake()
    {
        base.Awake();

        // m_poolCounts is read at the same index as m_poolList, so it needs at least as many
        // entries.
        for (int j = 0; j < m_poolList.Count; j++)
        {
            SetupPool(m_poolList[j]);
            while (m_pool[j].Count < m_poolCounts[j])
            {
                Effect effect = Instantiate<Effect>(m_poolList[j]);
                effect.transform.parent = transform;
                effect.gameObject.SetActive(false);
                m_pool[j].Add(effect);
            }
        }
    }

    /// <summary>
    /// Spawned runs a second time here, after SetPoints, so overrides that read the start and end
    /// points see the new values.
    /// </summary>
    public ProjectileEffect SpawnProjectile(ProjectileEffect effect, Vector3 start, Vector3 end)
    {
        Effect spawned = Spawn(effect, start);
        if (spawned)
        {
            ProjectileEffect projectile = spawned.GetComponent<ProjectileEffect>();
            SetupProjectile(projectile, start, end);
            projectile.Spawned();
            return projectile;
        }
        return null;
    }

    private void SetupProjectile(ProjectileEffect projectile, Vector3 start, Vector3 end)
    {
        projectile.SetPoints(start, end);
    }

    private void SetupPool(Effect effect)
    {
        int key = m_poolList.IndexOf(effect);
        if (!m_pool.ContainsKey(key))
        {
            m_pool.Add(key, new List<Effect>());
        }
    }

    /// <summary>
    /// The effect must be a prefab from m_poolList, because its index selects the pool. Returns
    /// null when every instance is active, because the pool never grows. The spawned effect is
    /// placed Effect.Z_DEPTH nearer on z.
    /// </summary>
    public Effect Spawn(Effect effect, Vector3 position)
    {
        //found free effect in pool
        int index = m_poolList.IndexOf(effect);
        foreach(var item in m_pool[index])
        {
            if (!item.gameObject.activeSelf)
            { 
                item.transform.position = position + new Vector3(0, 0, -Effect.Z_DEPTH);
                item.ResetLifetime();
                item.gameObject.SetActive(true);
                item.Spawned();
                return item;
            }
        }
        return null;
    }

    public Effect SpawnExplosion(float explosionRadius, Effect effect, Vector3 position)
    {
        EventManager.Send(new ExplosionOccurredEvent {explosionRadius = explosionRadius});
        return Spawn(effect, position);
    }
}
