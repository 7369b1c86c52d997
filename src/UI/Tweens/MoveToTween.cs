/*
 * Moves its object toward a world point and shrinks it over the same duration with DOTween, and
 * can destroy the object when done.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.Tweens
{
    public class MoveToTween : MonoBehaviour
    {
        [SerializeField]
        private float _duration = 1.0f;

        [SerializeField]
        private bool _destroyOnEnd;

        [SerializeField]
        private float _endScale = 0.1f;

        public void MoveTo(Vector3 waypoint)
        {
            // Inserting the scale tween at time 0 makes it run alongside the move rather than
            // after it.
            var sequence = DOTween.Sequence().Append(transform.DOMove(waypoint, _duration))
                .Insert(0f, transform.DOScale(_endScale, _duration));

            if (_destroyOnEnd)
            {
                sequence.onComplete = () => Destroy(gameObject);
            }

            sequence.Play();
        }
    }
}
