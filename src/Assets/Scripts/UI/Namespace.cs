// Module.cs imports this namespace but uses nothing from it; the declaration keeps the using valid.
namespace Assets.Scripts.UI
{
}
