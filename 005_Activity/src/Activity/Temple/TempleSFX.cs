/*
 * Plays the star clip as a one-shot on the attached AudioSource, so it can overlap other sounds on
 * that source.
 */
using General.Attributes;
using UnityEngine;

namespace Activity.Temple {
    [RequireComponent(typeof(AudioSource))]
    public class TempleSFX : global::General.ValvotixMonoBehaviour {
        [GetComponent]
        private AudioSource _source;

        [SerializeField]
        private AudioClip _starSound;

        public void PlayStarSound() {
            _source.PlayOneShot(_starSound);
        }
    }
}
