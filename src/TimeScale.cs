/*
 * A battle speed button that cycles Time.timeScale through 1, 2 and 5 and keeps its sprite and
 * label in step.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;

public class TimeScale : MonoBehaviour
{
   [SerializeField]
    private Image xView;
    [SerializeField]
    private Sprite x1;
    [SerializeField]
    private Sprite x2;
    [SerializeField]
    private Sprite x5;
    [SerializeField]
    private Text xText;

    private void Awake()
    {
        // Below the level set in Settings the button's object is deactivated, so the speed cannot
        // be changed.
        if (Singleton<PlayerData>.Instance.PlayerLevel >= CustomScriptableObject<Settings>.Instance.TimeScaleButtonMinLevel)
        {
            xView.sprite = x1;
            xText.text = "x1";
        }
        else
            gameObject.SetActive(false);
    }

    /// <summary>
    /// The scaled time belongs to the battle: leaving it goes back to normal speed.
    /// </summary>
    private void OnDestroy()
    {
        Time.timeScale = 1;
    }

    public void ScaleTime()
    {
        // Exact float comparisons hold because only 1, 2 and 5 are assigned here; any other value
        // falls through to the last branch and resets to 1.
        if (Time.timeScale == 1)
        {
            Time.timeScale = 2;
            xView.sprite = x2;
            xText.text = "x2";
        }
        else if (Time.timeScale == 2)
        {
            Time.timeScale = 5;
            xView.sprite = x5;
            xText.text = "x5";
        }
        else
        {
            Time.timeScale = 1;
            xView.sprite = x1;
            xText.text = "x1";
        }
    }
}
