using UnityEngine;

/// <summary>
/// The game's own log calls, handed on to the engine's log.
/// </summary>
public static class DebugWrapper
{
	public static void Log(object message)
	{
		Debug.Log(message);
	}

	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}
}
