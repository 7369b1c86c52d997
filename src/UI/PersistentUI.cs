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
            foreach(var go in _dinamicComponents) {
                var g = GameObject.Instantiate(go);
                g.transform.SetParent(_canvas.transform);
                // SetParent keeps the world transform by default, so reset the scale the canvas
                // would otherwise distort.
                g.transform.localScale = Vector3.one;
                // This sets world position, not position relative to the canvas.
                g.transform.position = Vector3.zero;
            }
        }
    }
}
