namespace Utils.Wrappers.PluginWrapper.Core
{
	using System;

	/// <summary>
	/// Platform side of a native plug-in; T is the data it is started with.
	/// </summary>
	public abstract class AbstractPluginCore<T>
	{
		/// <summary>
		/// Starts the plug-in; a core may report the outcome through the callback (success, error text).
		/// </summary>
		public abstract void Init(T data, Action<bool, string> onInitCallback);
	}
}
