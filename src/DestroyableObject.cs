using UnityEngine;

/// <summary>
/// Something in battle that weapons damage. The base keeps no health of its own: Module overrides TakeDamage
/// with its armour rules and calls this with the damage that got through.
/// </summary>
public class DestroyableObject : MonoBehaviour
{
    public virtual void TakeDamage(float dmg, bool armorFromDPS = false, float dps = 0f, bool isLaser = false, bool isExplosive = false)
    {
    }
}
