/*
 * Pools projectile instances per prefab. A prefab's index in m_poolList keys its list of instances
 * in m_pool. Spawn reuses the first inactive instance or instantiates a new one, so an instance
 * returns to the pool when its GameObject is deactivated.
 */
using Object = UnityEngine.Object;

using System.Collections.Generic;
using ShipBuilding.Projectiles;

public class ProjectileCache : NonPersistentSingleton<ProjectileCache>
{
    [UnityEngine.SerializeField]
    private List<Projectile> m_poolList;

    private Dictionary<int, List<Projectile>> m_pool = new Dictionary<int, List<Projectile>>();

    public Projectile Spawn(Projectile projectile, UnityEngine.Transform parent = null)
    {
        // A prefab missing from m_poolList is added to it, so each prefab has its own bucket.
        EnsurePool(projectile);
        // IndexOf returns the first match, so EnsurePool has already made sure this index exists.
        int projectileIndex = m_poolList.IndexOf(projectile);
        foreach (Projectile p in m_pool[projectileIndex])
        {
            // Inactive means free. It is reparented and activated, but its position and state are
            // not reset here.
            if (!p.gameObject.activeSelf)
            {
                p.transform.parent = parent; p.gameObject.SetActive(true);
                return p;
            }
        }

        // No free instance, so a new one is made and stored, which grows the pool by one.
        Projectile newProjectile = Object.Instantiate(projectile);
        newProjectile.transform.parent = parent;
        m_pool[projectileIndex].Add(newProjectile);
        return newProjectile;
    }

    private void EnsurePool(Projectile projectile)
    {
        if (!m_poolList.Contains(projectile))
            m_poolList.Add(projectile);
        int projectileIndex = m_poolList.IndexOf(projectile);
        if (false == m_pool.ContainsKey(projectileIndex))
        {
            m_pool.Add(projectileIndex, new List<Projectile>());
        }
    }
}
