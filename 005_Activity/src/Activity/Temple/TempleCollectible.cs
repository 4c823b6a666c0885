/*
 * A pickup that acts on the first entry of the player's collision object. It hides its model,
 * emits 10 reward particles, reports 1 to the activity controller's OnCollectible and plays the
 * star sound.
 */
using General.Attributes;
using UnityEngine;

namespace Activity.Temple
{
    [RequireComponent(typeof(Collider))]
    public class TempleCollectible : global::General.ValvotixMonoBehaviour
    {
        [SerializeField]
        private Collider _collider;

        [SerializeField]
        private GameObject _model;

        [SerializeField]
        private ParticleSystem _rewardParticles;

        public  Collider Collider => _collider;
        
        [FindInScene]
        private TempleActivityController _activityController;

        private bool _hasTriggered;

        private void OnTriggerEnter(Collider other)
        {
            // The collider stays active after pickup, so this flag is what stops a second entry
            // from counting.
            if (_hasTriggered)
            {
                return;
            }

            if (other.GetComponent<TemplePlayerCollisionManager>())
            {
                _hasTriggered = true;
                _model.gameObject.SetActive(false);
                _rewardParticles.Emit(10);
                _activityController.OnCollectible(1);
                FindAnyObjectByType<TempleSFX>().PlayStarSound();
            }
        }
    }
}
