// Stand-in for the Unity engine's Sprite, only as far as the UI needs it (a blank, named asset); drop this file where another stand-in defines Sprite.
namespace UnityEngine
{
    public partial class Sprite : Object
    {
    }
}
