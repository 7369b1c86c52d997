/*
 * Shows this object only from player level 3 and once the first-time flow has reached
 * BuyCharacter.
 */
using UnityEngine;

public class ShowButtonDailyQuest : MonoBehaviour
{
    void Start()
    {
        var forLevel = Singleton<Data.PlayerData>.Instance.PlayerLevel >= 3;
        var forCode = BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.States.BuyCharacter;
        gameObject.SetActive(forLevel & forCode);
    }
}
