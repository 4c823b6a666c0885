/*
 * One torch standing for a puzzle attempt: its fire object shows whether the life is still held,
 * and its star pops up when a remaining life is scored.
 */
using DG.Tweening;
using General.Attributes;
using UnityEngine;

namespace Activity.Temple
{
    public class PuzzleLife : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _particleSystem;
        [SerializeField] private GameObject _vfx;
        [SerializeField] private ParticleSystem _extinguishParticles;
        [SerializeField] private SpriteRenderer _star;
        [SerializeField] private ParticleSystem _starParticles;

        private readonly float _targetStarScale = 10.0f;
        
        /// <summary>
        /// Uses the fire object's active state in the hierarchy, so a hidden torch also reads as
        /// inactive.
        /// </summary>
        public bool LifeActive => _vfx.gameObject.activeInHierarchy;
        
        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        private void OnEnable()
        {
            _star.transform.localScale = Vector3.zero;
        }

        public void SetFireActive(bool active)
        {
            _vfx.gameObject.SetActive(active);

            if (active)
            {
                _particleSystem.Play();
            }
            else
            {
                // The extinguish burst plays only if the fire was actually burning, so repeated
                // calls stay quiet.
                if (_particleSystem.isPlaying)
                {
                    _particleSystem.Stop();
                    _extinguishParticles.Play();
                }
            }
        }

        public void ShowScoredStar()
        {
            _star.transform.DOScale(_targetStarScale, 0.2f).SetEase(Ease.OutSine);
            _starParticles.Play();
            FindAnyObjectByType<TempleSFX>().PlayStarSound();
            // Queued with a 3 second delay, this tween shrinks the star back to zero after it has
            // been shown.
            _star.transform.DOScale(0f, 0.2f).SetEase(Ease.InSine).SetDelay(3f);
        }
    }
}
