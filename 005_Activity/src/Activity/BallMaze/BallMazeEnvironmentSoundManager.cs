/*
 * Picks the ambient loop for the current biome at start and again each time the world block
 * manager raises BiomeChanged. Playback begins only when PlayEnvironmentSounds is called, which
 * the activity controller does after the countdown.
 */
using UnityEngine;

namespace Activity.BallMaze
{
    public class BallMazeEnvironmentSoundManager : MonoBehaviour
    {
        private AudioSource _audioSource;

        [SerializeField]
        private AudioClip[] _environmentSounds;

        [SerializeField]
        private BallMazeWorldBlockManager _ballMazeWorldBlockManager;

        private void Start()
        {
            _audioSource = GetComponent<AudioSource>();

            SetUpSfx(_ballMazeWorldBlockManager.GetCurrentBiome());
            _ballMazeWorldBlockManager.BiomeChanged += SetUpSfx;
        }

        private void SetUpSfx(BlockBiome biome)
        {
            
            // Forest uses clip 0. Lakes, River and every other biome use clip 1.
            switch (biome)
            {
                case BlockBiome.Lakes:
                    {
                        _audioSource.clip = _environmentSounds[1];
                    }
                    break;
                case BlockBiome.River:
                    {
                        _audioSource.clip = _environmentSounds[1];
                    }
                    break;
                case BlockBiome.Forest:
                    {
                        _audioSource.clip = _environmentSounds[0];
                    }
                    break;
                default:
                    {
                        _audioSource.clip = _environmentSounds[1];
                    }
                    break;
            }
        }

        public void PlayEnvironmentSounds()
        {
            _audioSource.Play();
        }
    }
}
