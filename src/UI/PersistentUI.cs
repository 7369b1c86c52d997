/*
 * Singleton UI root that, on Awake, instantiates each configured prefab under the first Canvas
 * among its children, resetting scale and world position.
 */
using UnityEngine;
namespace UI
{
    public class PersistentUI : BehaviourSingleton<PersistentUI>
    {
        [SerializeField]
        private GameObject[] _dinamicComponents;

        private Canvas _canvas;

        protected override void Awake()
        {
            base.Awake();
            _canvas = GetComponentInChildren<Canvas>();
            foreach(var prefab in _dinamicComponents) {
                var instance = GameObject.Instantiate(prefab);
                instance.transform.SetParent(_canvas.transform);
                // SetParent keeps world transform by default, so scale gets compensated for the
                // canvas scale; this restores unit local scale.
                instance.transform.localScale = Vector3.one;
                instance.transform.position = Vector3.zero;
            }
        }
    }
}
