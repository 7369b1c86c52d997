/*
 * Gives the object a random whole-degree Z rotation from 0 to 359 at Start.
 */
using UnityEngine;

public class RandomRotator : MonoBehaviour {
	void Start () {
        this.gameObject.transform.eulerAngles = new Vector3(0, 0, Random.Range(0, 360));
	}
}
