/*
 * Holds a temple puzzle's door, lives, raise block and four clue solution images. Each frame it
 * ranks the images by time spent highlighted and passes each one a flag saying whether it may
 * still highlight. OpenSesame raises the door to the exit point's height after a delay, with sound
 * and particles.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Activity.Temple
{
    public class TemplePuzzleObject : MonoBehaviour
    {
        #region SerializedFields

        [SerializeField]
        private Transform _door;

        [SerializeField]
        private ParticleSystem _doorParticles;

        [SerializeField]
        private Transform _doorExitPoint;

        [SerializeField]
        private List<PuzzleLife> _puzzleLives;

        [SerializeField]
        private AudioSource _audioSource;

        [SerializeField]
        private AudioClip _doorOpenClip;

        [SerializeField]
        private TemplePuzzleBlockRaise _blockToRaise;

        [SerializeField]
        private ClueSolutionImage _lowerLeftImage;

        [SerializeField]
        private ClueSolutionImage _upperLeftImage;

        [SerializeField]
        private ClueSolutionImage _lowerRightImage;

        [SerializeField]
        private ClueSolutionImage _upperRightImage;

        #endregion

        #region Properties

        public TemplePuzzleBlockRaise BlockToRaise => _blockToRaise;

        /// <summary>
        /// Builds a new list on each access, in the order lower left, upper left, lower right,
        /// upper right.
        /// </summary>
        public List<ClueSolutionImage> SolutionImages => new List<ClueSolutionImage>
                                                         {
                                                             _lowerLeftImage, _upperLeftImage, _lowerRightImage, _upperRightImage
                                                         };

        public ClueSolutionImage LowerLeftImage  => _lowerLeftImage;
        public ClueSolutionImage UpperLeftImage  => _upperLeftImage;
        public ClueSolutionImage LowerRightImage => _lowerRightImage;
        public ClueSolutionImage UpperRightImage => _upperRightImage;

        public List<PuzzleLife> PuzzleLives => _puzzleLives;

        #endregion

        private void Update()
        {
            UpdateSolutionImages();
        }

        /// <summary>
        /// Open the door.
        /// </summary>
        public void OpenSesame(float delay = 0f)
        {
            // Each call starts its own coroutine, so two calls run two tweens and two sounds.
            StartCoroutine(CO_OpenSesame(delay));
        }

        private IEnumerator CO_OpenSesame(float delay = 0f)
        {
            yield return new WaitForSeconds(delay);
            _door.DOMoveY(_doorExitPoint.position.y, 2f);
            PlayDoorOpenSound();
            _doorParticles.Play();

            // The door tween lasts 2 s, but sound and particles stop after 1.5 s. Stop halts
            // everything on the source, including one-shots.
            yield return new WaitForSeconds(1.5f);
            StopDoorOpenSound();
            _doorParticles.Stop();
        }

        public void PlayDoorOpenSound()
        {
            _audioSource.PlayOneShot(_doorOpenClip, 2.0f);
        }

        public void StopDoorOpenSound()
        {
            _audioSource.Stop();
        }

        private void UpdateSolutionImages()
        {
            // Visits images from most to least highlighted time; OrderByDescending is stable, so
            // ties keep list order.
            var sortedImages = SolutionImages.OrderByDescending(solutionImage => solutionImage.TimeSpentHighlighted);

            // Stays true until some image's UpdateHighlighting returns true; every image after
            // that one receives false.
            bool onlyOneHighlight = true;

            foreach (var clueSolutionImage in sortedImages)
            {
                if (clueSolutionImage.UpdateHighlighting(onlyOneHighlight))
                {
                    onlyOneHighlight = false;
                }
            }
        }
    }
}
