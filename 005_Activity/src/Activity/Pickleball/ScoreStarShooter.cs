/*
 * Plays a star celebration. It starts every child particle system, then raises three waves of
 * stars from a low start height, one single star and two groups, with a point sound 0.3 s apart.
 * After a 2 s hold it stops the particles and shrinks the waves to zero in staggered order.
 * ShootStars ignores calls while a run is active, because the coroutine handle is cleared only at
 * the end.
 */
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.Pickleball
{
    public class ScoreStarShooter : ValvotixMonoBehaviour
    {
        [SerializeField] private Transform _firstStar;
        [SerializeField] private Transform[] _secondStars;
        [SerializeField] private Transform[] _thirdStars;
        [GetComponent] private AudioSource _audioSource;
        [SerializeField] private AudioClip _pointSound;
        private Coroutine _starsCoroutine;
        /// <summary>
        /// Tween settings: stars start at scale 0.75, rise over 0.5 s and later shrink over 0.25 s.
        /// </summary>
        private const float TargetHeight = 1.45f;
        private const float MoveTime = 0.50f;
        private const float ShrinkTime = 0.25f;
        private const float DefaultScale = 0.75f;
        private const float DefaultY = -1;

        public void ShootStars()
        {
            // A second call during a run would start overlapping tweens and sounds, so it is
            // dropped.
            if (_starsCoroutine != null)
                return;

            _starsCoroutine = StartCoroutine(ShootStarProcess());
        }

        private System.Collections.IEnumerator ShootStarProcess()
        {
            // Collected once, so the same set that is started here is stopped after the hold.
            ParticleSystem[] allParticles = GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in allParticles)
            {
                p.Play();
            }

            // Each star is reset to the start height and scale before it rises, so a repeat run
            // starts from the same pose even after the previous shrink to zero.
            Vector3 pos = _firstStar.localPosition;
            pos.y = DefaultY;
            _firstStar.localPosition = pos;
            _firstStar.localScale = Vector3.one * DefaultScale;
            _firstStar.DOMoveY(TargetHeight, MoveTime).SetEase(Ease.OutCubic);
            _audioSource.PlayOneShot(_pointSound);
            // Each 0.3 s gap staggers the next wave and its sound.
            yield return new WaitForSeconds(0.3f);
            foreach (Transform starPos in _secondStars)
            {
                pos = starPos.localPosition;
                pos.y = DefaultY;
                starPos.localPosition = pos;
                starPos.transform.localScale = Vector3.one * DefaultScale;
                starPos.DOMoveY(TargetHeight, MoveTime).SetEase(Ease.OutCubic);
            }
            _audioSource.PlayOneShot(_pointSound);
            yield return new WaitForSeconds(0.3f);
            foreach (Transform starPos in _thirdStars)
            {
                pos = starPos.localPosition;
                pos.y = DefaultY;
                starPos.localPosition = pos;
                starPos.transform.localScale = Vector3.one * DefaultScale;
                starPos.DOMoveY(TargetHeight, MoveTime).SetEase(Ease.OutCubic);
            }
            _audioSource.PlayOneShot(_pointSound);
            yield return new WaitForSeconds(2);
            foreach (ParticleSystem p in allParticles)
            {
                p.Stop();
            }
            // Shrink delays of 0, 0.3 and 0.6 s mirror the rising order.
            _firstStar.DOScale(0, ShrinkTime).SetEase(Ease.OutCubic);
            foreach (Transform starPos in _secondStars)
            {
                starPos.DOScale(0, ShrinkTime).SetEase(Ease.OutCubic).SetDelay(0.3f);
            }
            foreach (Transform starPos in _thirdStars)
            {
                starPos.DOScale(0, ShrinkTime).SetEase(Ease.OutCubic).SetDelay(0.6f);
            }
            // Cleared without waiting for the shrink tweens, so a new run can start while they
            // still play.
            _starsCoroutine = null;
        }
    }
}
