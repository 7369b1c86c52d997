// Namespaces that the shop and offer popups still import from the store SDK and the old store wrapper, though they
// no longer use anything in them (the store is reached through Biller).

namespace UnityEngine.Purchasing
{
}

namespace MobileAppStore
{
}

namespace Engine.Maintenance
{
}
