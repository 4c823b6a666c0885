/*
 * Tips this obstacle by adding _rotation to its local angles over the given duration, speeding up
 * as it goes, then plays its particles.
 */
using DG.Tweening;
using UnityEngine;

namespace Activity.Temple
{
    public class FallingObstacle : TempleObstacle
    {
        [SerializeField]
        private ParticleSystem _fallParticles;

        [SerializeField]
        private Vector3 _rotation = new Vector3(0, 0, 90);

        public void Fall(float duration)
        {
            transform.DOLocalRotate(_rotation, duration, RotateMode.LocalAxisAdd)
                     .SetEase(Ease.InQuad)
                     .OnComplete(() => { _fallParticles.Play(); });
        }
    }
}
