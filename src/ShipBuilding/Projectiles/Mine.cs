using UnityEngine;

namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// A mine lies where it was laid and goes off when an enemy ship, shield or scrap comes within its explosion
    /// radius, or when its time runs out.
    /// </summary>
    public class Mine : Projectile
    {
        protected override float HitRadius
        {
            get { return Mathf.Max(explosionRadius, m_hitRadius); }
        }
    }
}
