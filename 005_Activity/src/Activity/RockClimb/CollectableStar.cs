/*
 * A star pickup that flies into the climber when a hand touches it and can also expire on a timer.
 * Collection reparents the star to the climber and tweens it to the body center. It then detaches
 * its particles and sound so they outlive the hidden star, and raises StarCollectedEvent. With a
 * lifetime set, Update counts down and, in the last half, keeps starting Flash coroutines whose
 * pauses shrink with the time left. The star is destroyed when a flash ends with no time
 * remaining.
 */
using System;
using System.Collections;
using DG.Tweening;
using General;
using General.Attributes;
using General.Globals;
using Activity.General;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Activity.RockClimb
{
    public class CollectableStar : ValvotixMonoBehaviour
    {
        [FindInScene] private RockClimberController _rockClimber;
        [SerializeField] private SpriteRenderer _starSprite;
        [SerializeField] private ParticleSystem _collectionParticles;
        [SerializeField] private SoundEffectController _soundEffect;

        private bool _collected;

        public event Action<CollectableStar> StarCollectedEvent;
        
        private void HandInteracted(RockClimberHand hand)
        {
            // Lets only the first touch collect the star; later touches, during or after the
            // flight, do nothing.
            if (_collected) return;
            
            _collected = true;
            
            transform.SetParent(_rockClimber.transform, true);
            // The target is converted into the climber's local space because DOLocalMove works in
            // local coordinates after the reparent.
            transform.DOLocalMove(_rockClimber.transform.InverseTransformPoint(_rockClimber.Character.CharacterCenterBody.position), 0.2f).SetEase(Ease.InBack).OnComplete(() =>
            {
                _collectionParticles.gameObject.SetActive(true);
                _collectionParticles.Play();
                // The particles are detached before the star is deactivated; otherwise
                // deactivating the star would take them down with it.
                _collectionParticles.transform.SetParent(null);
                
                gameObject.SetActive(false);
                
                StarCollectedEvent?.Invoke(this);
                
                _soundEffect.transform.SetParent(null);
                _soundEffect.Play();
                Destroy(_soundEffect.gameObject, 5f);
            });
        }
        

        // Casual destruction
        
        private bool _hasLifeTime;
        private float _lifeTime;
        private float _fullLifeTime;
        private const float FlashLength = 0.1f;
        private const float FlashLifetimeStart = 0.5f; // Percentage
        private Coroutine _flashCoroutine;
        private const float TimeBetweenFlashesFactor = 0.2f;
        
        public void SetLifetime(float lifetime)
        {
            _fullLifeTime = lifetime;
            _lifeTime = lifetime;
            _hasLifeTime = true;
        }

        private void Update()
        {
            if(_hasLifeTime == false) return;
            
            _lifeTime -= Time.deltaTime;

            // Before it warns to destroy
            if(_lifeTime > FlashLifetimeStart * _fullLifeTime) return;

            // There is already a flash going on
            if(_flashCoroutine != null) return;
            
            // The gap between flashes is a fifth of the time left. With a 10 s lifetime the first
            // flash starts near 5 s, stays hidden 0.1 s and shown 1 s, and the next flash gets
            // about 0.78 s.
            _flashCoroutine = StartCoroutine(Flash(_lifeTime * TimeBetweenFlashesFactor));
            
        }

        private IEnumerator Flash(float timeBetweenFlashes)
        {
            _starSprite.enabled = false;

            yield return new WaitForSeconds(FlashLength);

            // Destruction only happens at the end of a hidden phase, so the star disappears while
            // it is invisible.
            if (_lifeTime > 0)
            {
                _starSprite.enabled = true;

                yield return new WaitForSeconds(timeBetweenFlashes);
                _flashCoroutine = null;

                yield break;
            }
            
            Destroy(gameObject);
        }
    }
}
