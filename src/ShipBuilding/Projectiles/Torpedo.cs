namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// A torpedo flies as it was launched and explodes on the first enemy it meets; point defense can shoot it down.
    /// </summary>
    public class Torpedo : Projectile
    {
    }
}
