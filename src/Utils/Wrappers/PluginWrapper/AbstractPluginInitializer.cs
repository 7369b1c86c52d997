namespace Utils.Wrappers.PluginWrapper
{
	using Core;

	/// <summary>
	/// Picks the plug-in core for the platform the game runs on.
	/// </summary>
	public abstract class AbstractPluginInitializer<T>
	{
		public AbstractPluginCore<T> GetCore()
		{
			return GetCoreByPlatform();
		}

		protected abstract AbstractPluginCore<T> GetCoreByPlatform();
	}
}
