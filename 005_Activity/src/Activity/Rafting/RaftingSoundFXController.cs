/*
 * Plays a reward clip on the required AudioSource of the same object; PlayOneShot lets overlapping
 * rewards play without cutting each other off.
 */
using General;
using UnityEngine;
using General.Attributes;

namespace Activity.Rafting
{
    [RequireComponent(typeof(AudioSource))]
    public class RaftingSoundFXController : ValvotixMonoBehaviour
    {
        [GetComponent]
        private AudioSource _source = null!;
        [SerializeField]
        private AudioClip _rewardSound = null!;
        
        
        public void PlayRewardSound()
        {
            _source.PlayOneShot(_rewardSound);
        }
    }
}
