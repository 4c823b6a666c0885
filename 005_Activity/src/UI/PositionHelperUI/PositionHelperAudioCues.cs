/*
 * Speaks positioning cues from localized audio clips through a single AudioSource.
 * UpdateInstructions maps an instruction to a clip key, drops empty keys and, while muted, the
 * align-with-shape key, then passes the clip to PlayClip. PlayClip allows one cue per cooldown
 * window: a different clip arriving inside the window is deferred to the window's end by a
 * coroutine, and a newer deferred clip replaces an older one. PlayIntroClipAndWait is a separate
 * path for the device-height intro; it plays its clip, waits and then sets the overlay owner's
 * intro flag.
 */
using System;
using System.Collections;
using General;
using General.Attributes;
using General.Extensions;
using UI.PositionHelperUI.Conditions;
using UI.SkeletonDisplay;
using UnityEngine;

namespace UI.PositionHelperUI
{
    public class PositionHelperAudioCues : ValvotixMonoBehaviour
    {
        [SerializeField] private AudioSource _cueSource;

        // Audio Clip Keys
        private const string HoldStillKey = "Audio/PosHelper/Audio/HoldStill";
        private const string MoveBackKey = "Audio/PosHelper/Audio/MoveBack";
        private const string MoveTowardsCenterKey = "Audio/PosHelper/Audio/MoveTowardsCenter";
        private const string AlignWithShapeKey = "Audio/PosHelper/Audio/AlignWithShape";
        private const string TiltDownCameraKey = "Audio/PosHelper/Audio/TiltCameraDown";
        private const string CantSeeYourKneesKey = "Audio/PosHelper/Audio/CantSeeKnees";
        private const string CantSeeYourHeadKey = "Audio/PosHelper/Audio/CantSeeHead";
        private const string MoveBackAndSitDownKey = "Audio/PosHelper/Audio/MoveBackSitDown";
        private const string SitDownAndAlignWithShapeKey = "Audio/PosHelper/Audio/SitDownAlignWithShape";
        private const string StaySeatedKey = "Audio/PosHelper/Audio/StaySeated";

        /// <summary>
        /// Optional lookup; only PlayIntroClipAndWait uses it.
        /// </summary>
        [FindInScene(Mode = FindInSceneAttributeMode.Optional)]
        private SkeletonOverlayPosHelperOwner _skeletonOverlayPosHelperOwner;

        private const string TabletLowHeightForMarchingKey = "Audio/PosHelper/Instructions/TabletLowHeightForMarching";
        private const string TabletLowHeightKey = "Audio/PosHelper/Instructions/TabletLowHeight";
        private const string TabletNormalHeightKey = "Audio/PosHelper/Instructions/TabletNormalHeight";
        private const string TabletUprightKey = "Audio/PosHelper/Instructions/TabletUpright";

        /// <summary>
        /// Unscaled time of the last played cue. Starting at 0 means a cue in the first 3 seconds
        /// is deferred: at time 1.0 it waits 2.0 seconds.
        /// </summary>
        private float _lastFiredClip = 0;
        private const float CueCooldown = 3;
        /// <summary>
        /// Lets a repeat of the same clip inside the cooldown be dropped instead of queued.
        /// </summary>
        private AudioClip _lastClip;
        private Coroutine _delayedClipPlayRoutine;
        // Time until which the align-with-shape cue is suppressed.
        private float _alignMutedUntil = 0;

        #region Audio Playback

        public void UpdateInstructions(Instruction instruction)
        {
            // Both head-min-Y failures pick the tilt-down clip on laptops and the tablet-upright
            // clip elsewhere. The intro instructions map to empty because PlayIntroClipAndWait
            // voices them, and values not listed throw.
            string key = instruction switch
            {
                Instruction.Invalid => String.Empty,
                Instruction.InPosition => HoldStillKey,
                Instruction.FailedWidth_FirstTime => MoveBackKey,
                Instruction.FailedPassableHeadMaxY => AlignWithShapeKey,
                Instruction.FailedHeadX => MoveTowardsCenterKey,
                Instruction.FailedPassableHeadMinY => ApplicationValvotix.IsLaptop ? TiltDownCameraKey : TabletUprightKey,
                Instruction.FailedOptimalHeadMaxY => CantSeeYourHeadKey,
                Instruction.FailedOptimalKneesVisible => CantSeeYourKneesKey,
                Instruction.FailedWidth => MoveBackKey,
                Instruction.FailedOptimalHipsVisible => String.Empty,

                Instruction.FailedWidth_Sitting => MoveBackAndSitDownKey,
                Instruction.FailedOptimalHeadMinY => ApplicationValvotix.IsLaptop ? TiltDownCameraKey : TabletUprightKey,
                Instruction.FailedHeadY_Sitting => SitDownAndAlignWithShapeKey,
                Instruction.FailedHeadX_Sitting => MoveTowardsCenterKey,
                Instruction.InPosition_Sitting => StaySeatedKey,
                
                Instruction.IpadLowHeight => String.Empty,
                Instruction.IpadLowHeightToMarch => String.Empty,
                Instruction.IpadNormalHeight => String.Empty,
                _ => throw new ArgumentOutOfRangeException(nameof(instruction), instruction, null)
            };

            // No clip, no change to the cooldown state.
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            // Skip the align-with-shape cue while it is muted.
            if (key == AlignWithShapeKey && Time.unscaledTime < _alignMutedUntil)
            {
                return;
            }

            AudioClip clip = key.GetLocalizedObject<AudioClip>();
            PlayClip(clip);
        }

        public IEnumerator PlayIntroClipAndWait(Instruction instruction)
        {
            // Base padding in seconds after the clip. The normal-height intro adds 2, so a
            // 4-second clip waits 9 seconds in total.
            float waitTime = 3f;
            switch (instruction)
            {
                case Instruction.IpadLowHeight:
                    _cueSource.clip = TabletLowHeightKey.GetLocalizedObject<AudioClip>();
                    _cueSource.Play();
                    break;
                case Instruction.IpadLowHeightToMarch:
                    _cueSource.clip = TabletLowHeightForMarchingKey.GetLocalizedObject<AudioClip>();
                    _cueSource.Play();
                    break;
                case Instruction.IpadNormalHeight:
                    _cueSource.clip = TabletNormalHeightKey.GetLocalizedObject<AudioClip>();
                    _cueSource.Play();
                    waitTime += 2;
                    break;
                default:
                    Debug.LogError($"There is no audio clip for instruction: {instruction}");
                    break;
            }

            // Realtime wait, so a paused timescale does not hold the intro back.
            yield return new WaitForSecondsRealtime(waitTime + _cueSource.clip.length);
            // Setting this flag is what lets PositionHelper.UpdateUI leave its intro gate.
            _skeletonOverlayPosHelperOwner.PosHelperIntroComplete = true;
        }
        
        public void Stop()
        {
            CancelDelayedClipRoutine();
            if (_cueSource != null)
            {
                _cueSource.Stop();
            }
        }

        // Mute the align-with-shape cue for a window of time.
        public void MuteAlignCueFor(float seconds)
        {
            // Overwrites rather than extends: a later, shorter call can end the mute earlier.
            _alignMutedUntil = Time.unscaledTime + seconds;
        }

        private void PlayClip(AudioClip clip)
        {
            float timeSinceLastCue = Time.unscaledTime - _lastFiredClip;

            // Example: last cue at t=10, a different clip at t=11 gives timeSinceLastCue 1, which
            // is deferred by 2 seconds. The same clip at t=11 is dropped, and any pending deferred
            // clip is left in place.
            if (timeSinceLastCue > CueCooldown)
            {
                CancelDelayedClipRoutine();
                
                _cueSource.clip = clip;
                _lastClip = clip;
                _cueSource.Play();
                
                _lastFiredClip = Time.unscaledTime;
            }
            else
            {
                if (clip != _lastClip)
                {
                    CancelDelayedClipRoutine();
                    // Cancels the earlier pending clip first, so only the newest deferred clip can
                    // play.
                    _delayedClipPlayRoutine = StartCoroutine(FireClipDelayed(clip, Mathf.Clamp(CueCooldown - timeSinceLastCue, 0, CueCooldown)));
                }
            }
        }
        
        private void CancelDelayedClipRoutine()
        {
            if (_delayedClipPlayRoutine != null)
            {
                StopCoroutine(_delayedClipPlayRoutine);
                _delayedClipPlayRoutine = null;
            }
        }

        private IEnumerator FireClipDelayed(AudioClip clip, float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            // Goes back through PlayClip, so the cooldown is checked again instead of playing
            // unconditionally.
            PlayClip(clip);
        }
        #endregion
    }
}
