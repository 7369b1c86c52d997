/*
 * Moves this particle system's renderer onto the "particle" sorting layer at start.
 */
using UnityEngine;

namespace UI {

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemUI : MonoBehaviour {
	void Start () {
		GetComponent<Renderer>().sortingLayerName = "particle";
	}
}
}
