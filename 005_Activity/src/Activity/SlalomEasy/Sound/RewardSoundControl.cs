/*
 * Pans the reward source to the player x ratio and plays its assigned clip.
 */
using General;
using UnityEngine;

namespace Activity.SlalomEasy.Sound {
    public class RewardSoundControl : ValvotixMonoBehaviour {
        [SerializeField] private AudioSource _rewardSource;

        public void PlaySuccess(float playerXRatio) {
            _rewardSource.panStereo = playerXRatio;
            _rewardSource.Play();
        }
    }
}
