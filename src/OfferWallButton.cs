/*
 * On Awake, wires the button to open the offer wall if the player's level meets the configured
 * minimum, and otherwise hides it. The check runs only once, when the object awakes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OfferWallButton : MonoBehaviour
{
    private void Awake()
    {
        if (Singleton<Data.PlayerData>.Instance.PlayerLevel >= Data.CustomScriptableObject<Settings>.Instance.OfferWallMinHeroLevel)
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnClick()
    {
        AdvertisingManager.Instance.ShowOfferWall(null);
    }
}
