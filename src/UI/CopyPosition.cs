/*
 * Keeps this RectTransform at the screen position of another transform by sampling it every 0.15
 * seconds in a coroutine. The target is set through SetTarget or the static Apply, which first
 * adds this component to the follower if it is missing. OnDisable clears the target, so the
 * follower stays put after it is enabled again until a new target is set.
 */
using System.Collections;
using Utils;

using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(RectTransform))]
    public class CopyPosition : MonoBehaviour
    {
        [SerializeField]
        private Transform _target;

        private RectTransform _transform;

        /// <summary>
        /// Cached once, because the coroutine writes to this RectTransform on every pass.
        /// </summary>
        private void Awake()
        {
            _transform = GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            if (_target != null)
            {
                StartCoroutine(CopyCoroutine());
            }
        }

        private void OnDisable()
        {
            _target = null;
        }

        /// <summary>
        /// The target is checked again on every pass, because OnDisable can set it to null while
        /// the loop is still running.
        /// </summary>
        private IEnumerator CopyCoroutine()
        {
            while (true)
            {
                if (_target != null)
                {
                    Vector2 targetPosition = PointerHelper.GetScreenCoordinates(_target);
                    PointerHelper.SetScreenCoordinates(_transform, targetPosition);
                }

                yield return new WaitForSeconds(0.15f);
            }
        }

        public void SetTarget(Transform target)
        {
            _target = target;
            // Calls OnEnable directly so that copying starts as soon as a target is assigned.
            OnEnable();
        }

        /// <summary>
        /// Reuses a CopyPosition already on the follower, or adds one, then retargets it.
        /// </summary>
        public static void Apply(Transform target, GameObject follower)
        {
            CopyPosition copyPos;
            if ((copyPos = follower.GetComponent<CopyPosition>()) != null)
            {
                copyPos.SetTarget(target);
            }
            else
            {
                copyPos = follower.AddComponent<CopyPosition>();
                copyPos.SetTarget(target);
            }
        }
    }
}
