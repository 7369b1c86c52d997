/*
 * Plays the hide animation state for a win or a loss detail box.
 */
using UnityEngine;

public class BattleDetailElement : MonoBehaviour {
	
	public void HideWin(){
		GetComponent<Animator>().Play("BattleDetailBoxWinHide");
	}
	public void HideLose(){
		GetComponent<Animator>().Play("BattleDetailBoxLoseHide");
	}
}
