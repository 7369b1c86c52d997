/*
 * Activates an instance of a given prefab under the target root and returns its component,
 * creating each prefab's instance only once and reusing it on later calls. Stop hides the current
 * instance and this controller's own object; the camera is sized to a ship separately through
 * ConfigureCameraSizeFor.
 */
using System.Collections.Generic;
using UnityEngine;
using Unibill.Demo;
using Zenject;

namespace UI {
    public class TextureRenderController : MonoBehaviour {
        [SerializeField]
        private Transform _targetRoot;
        [SerializeField]
        private TextureRenderCamera _textureRenderCamera;

        [Inject]
        private IInstantiator _instantiator;

        private GameObject _currentTarget;

        /// <summary>
        /// Keyed by prefab; Clear on destroy only empties the map and does not destroy the
        /// instances.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject>
            _prefabsAndExamples = new Dictionary<GameObject, GameObject>();

        public T Show<T>(T prefab, float scaleOverride = 1f) where T : MonoBehaviour {
            if (!_prefabsAndExamples.ContainsKey(prefab.gameObject)) {
                _currentTarget = _instantiator.InstantiatePrefab(prefab, _targetRoot);
                // Only the instance's root gets this object's layer; child objects keep their own.
                _currentTarget.layer = gameObject.layer;
                _prefabsAndExamples.Add(prefab.gameObject, _currentTarget);
            } else {
                _currentTarget = _prefabsAndExamples[prefab.gameObject];
            }

            _currentTarget.SetActive(true);

            // The scale is applied only when it differs from 1, so a reused instance keeps an
            // earlier override: Show(p, 2) then Show(p) leaves the scale at 2.
            if (!scaleOverride.Equals(1f)) {
                _currentTarget.transform.localScale = new Vector3(scaleOverride, scaleOverride, scaleOverride);
            }

            gameObject.SetActive(true);

            return _currentTarget.GetComponent<T>();
        }

        public void ConfigureCameraSizeFor(Ship ship) {
            if (ship == null) {
                return;
            }

            _textureRenderCamera.ZoomOutToShip(ship, 0f);
        }

        public void Stop() {
            if (_currentTarget != null) {
                _currentTarget.SetActive(false);
            }

            // Unity's overloaded equality makes this false once the component is destroyed, so
            // Stop can still be called afterwards without touching gameObject.
            if (this != null) {
                gameObject.SetActive(false);
            }
        }

        private void OnDestroy() {
            _prefabsAndExamples.Clear();
        }
    }
}
