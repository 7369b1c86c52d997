namespace Utils.Wrappers.PluginWrapper
{
	using System;
	using Core;

	/// <summary>
	/// Game-side access to a native plug-in: Init takes the core its initializer picks and starts it with the wrapper's
	/// data. Core is null until Init.
	/// </summary>
	public abstract class AbstractPluginWrapper<TCore, T> where TCore : AbstractPluginCore<T>
	{
		protected TCore Core { get; private set; }

		public void Init(Action<bool, string> onInitCallback)
		{
			Core = (TCore)GetInitializer().GetCore();
			Core.Init(GetPluginData(), onInitCallback);
		}

		protected abstract AbstractPluginInitializer<T> GetInitializer();

		protected abstract T GetPluginData();
	}
}
