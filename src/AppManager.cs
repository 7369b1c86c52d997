/*
 * Static entry point that quits the game through Unity's Application.Quit.
 */
using UnityEngine;

public static class AppManager
{
	public static void Quit()
	{
		Application.Quit();
	}
}
