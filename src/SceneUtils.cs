/*
 * Tells whether the active scene is the player menu by comparing scene names.
 */
using UnityEngine.SceneManagement;

public static class SceneUtils
{
    public static bool IsPlayerMenu()
    {
        return SceneManager.GetActiveScene().name == SceneName.PlayerMenu.ToString();
    }
}
