/*
 * At Start, snaps a flare to the ground and aims it along a horizontal direction, then loops its
 * light between full and half intensity. The gizmo previews that direction in edit mode only.
 */
using DG.Tweening;
using UnityEngine;

namespace Activity.Temple
{
    public class FlareController : MonoBehaviour
    {
        [SerializeField]
        private Renderer _flareBody;

        [SerializeField]
        private Vector2 _direction = new Vector2(1f, 0.5f);

        [SerializeField]
        private Light _flareLight;

        /// <summary>
        /// _direction.x and _direction.y map to world x and z; the default (1, 0.5) normalizes to
        /// about (0.894, 0, 0.447).
        /// </summary>
        private Vector3 Direction => new Vector3(_direction.x, 0, _direction.y).normalized;

        void Start()
        {
            GroundFlare();
            // A Yoyo tween with -1 loops moves to half the starting intensity in 0.2 s and back,
            // forever.
            _flareLight.DOIntensity(_flareLight.intensity / 2f, 0.2f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }

        private void GroundFlare()
        {
            Vector3 flareExtents      = _flareBody.bounds.size;
            Vector3 flareEndPos       = transform.position;
            Vector3 flareIlluminatePos = flareEndPos + Direction * flareExtents.y;

            // Each ray starts 5 units up and reaches 10 units down, so ground within 5 units
            // either way is found; on a miss the unadjusted point is kept.
            if (Physics.Raycast(flareEndPos + Vector3.up * 5f, Vector3.down, out var hitDown, 10f))
            {
                flareEndPos = hitDown.point;
            }

            if (Physics.Raycast(flareIlluminatePos + Vector3.up * 5, Vector3.down, out var hitIlluminate, 10))
            {
                flareIlluminatePos = hitIlluminate.point;
            }

            // Both points are lifted by half the body's x size, so the flare sits on the ground
            // and points level at its aim spot.
            transform.position = flareEndPos + Vector3.up * flareExtents.x / 2;
            transform.LookAt(flareIlluminatePos + Vector3.up * flareExtents.x / 2);
        }

        private void OnDrawGizmos()
        {
            if (Application.isPlaying)
            {
                return;
            }

            if (_flareBody == null)
            {
                return;
            }

            Vector3 position = transform.position;
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(position, position + Direction * _flareBody.bounds.size.y);
        }
    }
}
