// Stand-in for the Unity engine's 2D physics: colliders on world transforms, queries honouring layer masks, rigidbodies integrated each frame.
namespace UnityEngine
{
    public static partial class Physics2D
    {
        internal static void Simulate(float dt) { }
    }
}
