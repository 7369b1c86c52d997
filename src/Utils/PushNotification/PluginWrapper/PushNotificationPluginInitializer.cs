/*
 * Supplies the wrapper's core by returning a new Android core.
 */
namespace Utils.PushNotification.PluginWrapper
{
	using Wrappers.PluginWrapper;
	using Wrappers.PluginWrapper.Core;

	public class PushNotificationPluginInitializer : AbstractPluginInitializer<object>
	{
		protected override AbstractPluginCore<object> GetCoreByPlatform()
		{
			return new AndroidPushNotificationPluginCore();
		}
	}
}
