/*
 * A gate reward that stops its gate posts from counting as hittable once it is collected, missed
 * or failed. Collecting also hides the star and emits 10 particles, and Reset shows the star
 * again.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class GateReward : Reward
    {
        [SerializeField]
        private Renderer _gateStarRenderer;
        [SerializeField]
        private ParticleSystem _rewardParticles;
        [SerializeField]
        private Obstacle[] _gatePosts;
        public override void ReportRewardCollected()
        {
            base.ReportRewardCollected();
            foreach (var obstacle in _gatePosts)
            {
                obstacle.DisableHit();
            }
            _gateStarRenderer.enabled = false;
            // Emit releases 10 particles at once, apart from the system's normal emission.
            _rewardParticles.Emit(10);
        }
        public override void Reset()
        {
            base.Reset();
            _gateStarRenderer.enabled = true;
        }
        protected override void OnMissOrFailure()
        {
            base.OnMissOrFailure();
            foreach (var obstacle in _gatePosts)
            {
                obstacle.DisableHit();
            }
        }
    }
}
