/*
 * UI button handlers forwarding Reroll, as a paid reroll, and Fight to the RerollManager
 * singleton.
 */
using UnityEngine;

public class RerollButton : MonoBehaviour
{
	public void Reroll()
	{
		RerollManager.Instance.Reroll();
	}

	public void Fight()
	{
		RerollManager.Instance.StartBattle();
	}
}
