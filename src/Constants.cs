/// <summary>
/// LinkButton and FreeBundleButton import this namespace; nothing in it is used.
/// </summary>
namespace Constants
{
}
