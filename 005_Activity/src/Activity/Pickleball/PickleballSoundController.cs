/*
 * Plays crowd claps through the attached AudioSource: PlayClap picks one of the normal clips at
 * random, and PlayBiggerClap plays the single bigger clip.
 */
using System;
using General;
using General.Attributes;
using UnityEngine;


namespace Activity.Pickleball
{
    public class PickleballSoundController : ValvotixMonoBehaviour
    {
        [GetComponent] private AudioSource _audioSource;
        
        [SerializeField] private AudioClip[] _normalClaps;
        [SerializeField] private AudioClip _biggerClap;

        public void PlayClap()
        {
            // The int overload of Random.Range excludes its upper bound, so the index stays inside
            // the array; at least one clip must be assigned.
            var index = UnityEngine.Random.Range(0, _normalClaps.Length);
            var clip = _normalClaps[index];
            _audioSource.PlayOneShot(clip);
        }

        public void PlayBiggerClap()
        {
            _audioSource.PlayOneShot(_biggerClap);
        }
    }
}
