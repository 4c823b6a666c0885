using DG.Tweening;
using UnityEngine;

namespace Activity.Rafting
{
    /// <summary>
    /// Used to turn audio on/off depending on if the player has passed the collider attached to this component
    /// </summary>
    public class RaftingAudioTrigger : MonoBehaviour
    {
        [SerializeField]
        private bool _turnAudioOn = true;
        [SerializeField]
        private AudioSource _connectedAudio;
        
        
        private void Awake()
        {
            // Only triggers that fade audio in start it silent; fade-out triggers leave the
            // starting volume untouched.
            if (!_turnAudioOn)
            {
                return;
            }

            _connectedAudio.volume = 0;
        }

        private void OnTriggerEnter(Collider other)
        {
            Debug.Log(other.gameObject.name);
            if (!other.GetComponent<PlayerMover>())
            {
                return;
            }

            var targetVolume = _turnAudioOn ? 1 : 0;

            // Kills any running fade first so that overlapping triggers do not fight over the
            // volume.
            _connectedAudio.DOKill();
            _connectedAudio.DOFade(targetVolume, 4f);
        }
    }
}
