/*
 * Handles a slalom reward. Collecting it turns off the post's hit, hides the star and emits 15
 * particles. A miss or failure also turns off the post's hit, and Reset shows the star again.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class SlalomReward : Reward
    {
        [SerializeField] private Obstacle _slalomPost;
        [SerializeField] private ParticleSystem _rewardParticles;
        [SerializeField] private MeshRenderer _starMesh;

        public override void ReportRewardCollected()
        {
            base.ReportRewardCollected();
            _slalomPost.DisableHit();
            _starMesh.enabled = false;
            _rewardParticles.Emit(15);
        }

        public override void Reset()
        {
            base.Reset();
            _starMesh.enabled = true;
        }

        protected override void OnMissOrFailure()
        {
            base.OnMissOrFailure();
            _slalomPost.DisableHit();
        }
    }
}
