/*
 * Moves a trigger collider to the player's palm and aims it at the current puzzle's images, then
 * highlights an image it touches. When an avatar spawns, the palm Transform for this side is
 * looked up. TempleInput then calls UpdatePosition every LateUpdate, which needs that palm to be
 * set by then. The trigger callbacks keep a list of touched images in the order they were entered.
 * While a puzzle is active, Update highlights the first image in that list.
 */
using System.Collections.Generic;
using System.Linq;
using General.Attributes;
using General.Avatars;
using UnityEngine;

namespace Activity.Temple {
    [RequireComponent(typeof(Collider))]
    public class TempleHandInput : global::General.ValvotixMonoBehaviour {
        [FindInScene]
        private PuzzleController _puzzleController;
        [FindInScene]
        private PlayerAvatarManager _avatarManager;
        [SerializeField]
        private bool _isLeft;

        /// <summary>
        /// Images this trigger currently overlaps, in order of entry, with no duplicates. Index 0
        /// is the earliest entry that is still touching, and it is the one that gets highlighted.
        /// </summary>
        private readonly List<ClueSolutionImage> _collidingImages = new List<ClueSolutionImage>();

        private Transform _palm;
        
        private const float MinAngleFromVertical = 20;
        private const float MaxAngleFromVertical = 160;

        protected override void Awake() {
            base.Awake();
            // _palm stays null until this event fires, so UpdatePosition cannot run before an
            // avatar has spawned.
            _avatarManager.OnAvatarSpawned += HandleAvatarSpawned;
        }

        private void OnEnable() {
            // just in case something goes wrong, let's clear it
            _collidingImages.Clear();
        }

        private void Update() {
            ProcessPuzzleSelection();
        }

        private void HandleAvatarSpawned() {
            var avatar = _avatarManager.Avatar.GetComponentInChildren<TempleAvatar>();
            if (avatar == null) {
                Debug.LogError("TempleAvatar component not found in PlayerAvatar");
                return;
            }
            _palm = avatar.GetPalmForSide(_isLeft);
        }

        private void ProcessPuzzleSelection() {
            if (!_puzzleController.PuzzleActive) {
                return;
            }

            // Only one image is highlighted per frame, even when several overlap. TickHiglight is
            // called every frame the overlap lasts.
            if (_collidingImages.Any()) {
                var bestCollidingImage = _collidingImages.First();
                bestCollidingImage.TickHiglight();
            }
        }

        private void OnTriggerEnter(Collider other) {
            var image = other.GetComponent<ClueSolutionImage>();
            // Colliders without a ClueSolutionImage, such as other scenery, are ignored.
            if (!image) {
                return;
            }

            // The Contains check stops a second entry for the same image, so one Remove in
            // OnTriggerExit is enough to drop it.
            if (!_collidingImages.Contains(image)) {
                _collidingImages.Add(image);
            }
        }

        private void OnTriggerExit(Collider other) {
            var image = other.GetComponent<ClueSolutionImage>();
            if (!image) {
                return;
            }

            _collidingImages.Remove(image);
        }

        public void UpdatePosition(Vector3 shoulderPosition, Vector3 elbowPosition, Vector3 handPosition, Vector3 playerForward) {
            if (!_puzzleController.PuzzleActive) {
                return;
            }

            transform.position = _palm.position;

            var dirVector = (handPosition - shoulderPosition).normalized;
            // This is the angle between world up and the shoulder-to-hand direction, measured
            // about the player's forward axis. Its sign tells which side the arm is raised on, and
            // its size runs from 0 for straight up to 180 for straight down.
            var angle = Vector3.SignedAngle(Vector3.up, dirVector, playerForward);

            // if hand is off to the right, target palm toward top left image
            var isRight = angle > 0f;
            // The image pair is chosen across the body, so a positive angle aims at the left
            // column and a negative angle at the right column.
            var upperImage = isRight ? _puzzleController.CurrentPuzzle.Object.UpperLeftImage : _puzzleController.CurrentPuzzle.Object.UpperRightImage;
            var lowerImage = isRight ? _puzzleController.CurrentPuzzle.Object.LowerLeftImage : _puzzleController.CurrentPuzzle.Object.LowerRightImage;

            var upper = upperImage.transform.position;
            var lower = lowerImage.transform.position;

            // create direction and virtual points to mark the start of current direction to the upperImage and the end of current direction to the lowerImage from the other end
            var crossVector = (upper - lower).normalized;
            // The two virtual end points lie 1.5 times the image spacing beyond each image. The
            // full sweep is therefore 4 spacings long, with the upper image at t = 0.625 and the
            // lower image at t = 0.375.
            var distance = Vector3.Distance(lower, upper) * 1.5f; // 50% padding to start/stop targeting
            var extendedLower = lower - crossVector * distance;
            var extendedUpper = upper + crossVector * distance;

            // angle from vertical, normalized from -180 to 180, and inverted (in order to get 0 -> 1)
            var absAngle = Mathf.InverseLerp(180f, 0f, Mathf.Abs(angle));
            // Worked example: with the arm straight up, |angle| is 0 and t is 1, which aims at
            // extendedUpper. At 90 degrees, t is 0.5, the midpoint between the two images. The
            // upper image is hit at about 67.5 degrees and the lower one at about 112.5 degrees.
            var target = Vector3.LerpUnclamped(extendedLower, extendedUpper, absAngle);

            transform.rotation = Quaternion.LookRotation(target - transform.position);
        }
    }
}
