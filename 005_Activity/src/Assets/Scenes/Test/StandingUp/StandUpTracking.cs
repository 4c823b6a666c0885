/*
 * Counts sit-to-stand repetitions from the height of the midpoint between the shoulders, and does
 * nothing while the input sensor is disconnected. Update calls TrackStandUpSimple each frame. That
 * method seeds its baselines on the first frame. It then keeps a running highest and lowest
 * shoulder height and switches stance only after the body has settled for two seconds away from
 * the height of the last stance change. Each stance change shows the success overlay and updates
 * the prompt text. The rep count, debug labels and three on-screen markers are refreshed on every
 * frame. TrackStandup is a separate pose test that compares torso length with leg length and keeps
 * its own sit and stand timers.
 */
using System.Collections;
using DG.Tweening;
using General;
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;
using TMPro;
using UnityEngine;
using Globals = General.Globals;

namespace Assets.Scenes.Test.StandingUp
{
    public class StandUpTracking:ValvotixMonoBehaviour
    {

        /// <summary>
        /// Needs at least six labels, because TrackStandUpSimple writes slots 0 to 5.
        /// </summary>
        [SerializeField] private TextMeshProUGUI[] debugs;
        [SerializeField] private CanvasGroup canvasSuccess;
        [SerializeField] private TextMeshProUGUI successText;
        [SerializeField] private TextMeshProUGUI countText;
        [SerializeField] private RectTransform shoulderCenterVisualizer;
        [SerializeField] private RectTransform minBarVisualizer;
        [SerializeField] private RectTransform maxBarVisualizer;
        private enum Stance
        {
            SITTING,
            STANDING
        }

        [SerializeField]
        private float minimumTimeToHoldPose = 0.5f;

        private Stance currentStance = Stance.SITTING;

        /// <summary>
        /// standTimer, sitTimer and wasSitting are read and written only by TrackStandup.
        /// </summary>
        private float standTimer = 0;
        private float sitTimer = 0;
        private bool wasSitting = false;
        private int standingCount = 0;

        private readonly int TotalSamples = 5;
        private int SamplesLeft = 5;
        private float[] ZStartSamples;
        private float StartZ;
        private bool CapturedStartingZ = false;
        /// <summary>
        /// Height envelope: Highest is raised on any frame, Lowest is lowered only while standing,
        /// and each is reset to the current height when the stance flips.
        /// </summary>
        private float Lowest = Mathf.Infinity;
        private float Highest = Mathf.NegativeInfinity;

        private float previousZ = 0;
        private float previousY = 0;
        /// <summary>
        /// Shoulder height at the last stance change; the next change needs the body to move more
        /// than 0.1 away from it.
        /// </summary>
        private float LastStanceY = 0;
        private float StanceChangeTimer = 0;
        protected override void Start()
        {
            base.Start();
            canvasSuccess.alpha = 0;
            ZStartSamples = new float[TotalSamples];
            SamplesLeft = TotalSamples;
        }

        private void Update()
        {
            if (!Globals.Singleton<InputManager>.Instance.Sensor.IsConnected)
            {
                return;
            }

            debugs[0].text = "Left shoulder = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderLeft);
            
            TrackStandUpSimple();

        }

        /// <summary>
        /// Example: sitting at height 0.2 seeds Lowest to 0.2. Rising to 0.35 puts the body 0.15
        /// from LastStanceY. After two seconds of slow movement it becomes STANDING with count 1
        /// and Highest 0.35. Sitting back to 0.2 is then below Highest, so it flips back to SITTING
        /// with Lowest 0.2.
        /// </summary>
        private void TrackStandUpSimple()
        {
            var shoulderLeft = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderLeft);
            var shoulderRight = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderRight);
            var shouldCenter = (shoulderLeft + shoulderRight) / 2f;

            float numSecondsToChangeStance = 2f;
            float minSpeedToChangeStanceThreshold = 0.1f;
            float minAmountToChangeStanceThresholdFromBase = 0.1f;

            // Horizontal span between the shoulders; it only feeds the debug label and the stored
            // start and previous values.
            var posX = shoulderRight.x - shoulderLeft.x;

            // Seeding from the first frame keeps Lowest and Highest from staying at their infinite
            // start values and gives changeY a real previous height.
            if (!CapturedStartingZ)
            {
                CapturedStartingZ = true;
                StartZ = posX;
                previousY = shouldCenter.y;
                previousZ = posX;

                Lowest = shouldCenter.y;
                Highest = shouldCenter.y;
                LastStanceY = shouldCenter.y;
            }

            // changeY is signed, so any downward move counts as slow in the check below; only a
            // rise of 0.1 or more in one frame resets the timer.
            var changeY = shouldCenter.y - previousY;
            // LastStanceY starts at the first tracked height, so before any change the distance is measured from there.
            var distanceFromStartingPoint = Mathf.Abs(shouldCenter.y - LastStanceY);

            
            // Check if position exceeds starting threshold
            if (distanceFromStartingPoint > minAmountToChangeStanceThresholdFromBase)
            {
                var highestDistance = Mathf.Abs(Highest - shouldCenter.y);
                var lowestDistance = Mathf.Abs(Lowest - shouldCenter.y);

                // Movement is slow, start counter to change stance
                if (changeY < minSpeedToChangeStanceThreshold)
                {
                    // Unscaled time, so the two-second settle keeps counting even when the time
                    // scale is changed or set to zero.
                    StanceChangeTimer += Time.unscaledDeltaTime;
                }
                // Otherwise if we're changing stance too quickly, reset the timer
                else
                {
                    StanceChangeTimer = 0;
                }

                // Once the trigger is up, actually change stances
                if (StanceChangeTimer >= numSecondsToChangeStance)
                {
                    bool stanceChanged = false;
                    
                    // Standing counts only if the body is above the Lowest height recorded so far;
                    // sitting needs it to be below Highest.
                    if (currentStance == Stance.SITTING)
                    {
                        // Valid count on standing
                        if (shouldCenter.y > Lowest)
                        {
                            currentStance = Stance.STANDING;
                            standingCount++;
                            Highest = shouldCenter.y;
                            stanceChanged = true;
                        }
                    }
                    else
                    {
                        if (shouldCenter.y < Highest)
                        {
                            currentStance = Stance.SITTING;
                            Lowest = shouldCenter.y;
                            stanceChanged = true;
                        }
                    }

                    if (stanceChanged)
                    {
                        successText.text = $"Great! Now {(currentStance == Stance.STANDING ? "sit" : "stand")}";
                        
                        CompleteTask();
                        // Moving LastStanceY to the current height makes the distance zero, so the
                        // else branch clears StanceChangeTimer on the next frame and a fresh
                        // two-second settle is needed.
                        LastStanceY = shouldCenter.y;
                    }
                }
            }
            else StanceChangeTimer = 0;

            
            if (shouldCenter.y < Lowest && currentStance == Stance.STANDING)
            {
                Lowest = shouldCenter.y;
            }

            if (shouldCenter.y > Highest)
            {
                Highest = shouldCenter.y;
            }
            
            // The visualizer's parent must be a RectTransform, or this cast throws
            // InvalidCastException.
            var canvas = (RectTransform) shoulderCenterVisualizer.parent;
            debugs[0].text = "Center: " + shouldCenter;
            debugs[1].text = "Highest: " + Lowest;
            debugs[2].text = "Lowest: " + Highest;
            debugs[3].text = "Z Position: " + posX;
            debugs[4].text = "Stance Change Timer: " + Mathf.Clamp(numSecondsToChangeStance - StanceChangeTimer, 0, Mathf.Infinity).ToString();
            debugs[5].text = "Stance: " + currentStance;
            
            countText.text = "Rep Count: " + standingCount;

            // A skeleton coordinate of 1 places the marker half the canvas width or height away
            // from its anchor, so a y of 0.5 on a 1080-high canvas gives 270.
            shoulderCenterVisualizer.anchoredPosition = new Vector2(canvas.rect.width/2f * shouldCenter.x, canvas.rect.height/2f * shouldCenter.y);
            minBarVisualizer.anchoredPosition = new Vector2(0, canvas.rect.height/2f * Lowest);
            maxBarVisualizer.anchoredPosition = new Vector2(0, canvas.rect.height/2f * Highest);
            
            previousZ = posX;
            // Stored for the next frame's changeY.
            previousY = shouldCenter.y;
        }

        /// <summary>
        /// Ignores the frame when either ankle's y is at or below -1. Otherwise it treats the pose
        /// as standing when the shoulder-to-hip and hip-to-ankle lengths on the left side differ by
        /// less than 0.2. Each pose must hold for minimumTimeToHoldPose.
        /// </summary>
        private void TrackStandup()
        {
            var shoulderLeft = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderLeft);
            var shoulderRight = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderRight);
            var hipLeft = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.HipLeft);
            var hipRight = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.HipRight);
            var ankleLeft = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.AnkleLeft);
            var ankleRight = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.AnkleRight);
            
            
            if (ankleLeft.y <= -1 ||
                ankleRight.y <= -1)
            {
                return;
            }
            
            // Example: shoulder-to-hip 0.5 and hip-to-ankle 0.6 differ by 0.1, which counts as
            // standing; a hip-to-ankle of 0.25 differs by 0.25, which counts as sitting.
            if (Mathf.Abs(Mathf.Abs(shoulderLeft.y - hipLeft.y) - Mathf.Abs(hipLeft.y - ankleLeft.y)) < 0.2f)
            {
                sitTimer = 0;
                standTimer += Time.deltaTime;

                // A rep counts only after a sitting hold has set wasSitting, so standing at the
                // start is not counted.
                if (standTimer >= minimumTimeToHoldPose && wasSitting)
                {
                    currentStance = Stance.STANDING;
                    standTimer = 0;
                    standingCount++;
                    wasSitting = false;
                    
                    CompleteTask();
                }
            }
            else
            {
                standTimer = 0;
                sitTimer += Time.deltaTime;

                if (sitTimer >= minimumTimeToHoldPose && !wasSitting)
                {
                    currentStance = Stance.SITTING;
                    sitTimer = 0;
                    wasSitting = true;
                }
            }

            countText.text = standingCount.ToString();
            debugs[1].text = Mathf.Abs(Mathf.Abs(shoulderLeft.y - hipLeft.y) - Mathf.Abs(hipLeft.y - ankleLeft.y)).ToString("0.00");
            debugs[2].text = currentStance.ToString();
        }

        private void CompleteTask()
        {
            StartCoroutine(ShowCompleteCanvas());
        }
        
        private IEnumerator ShowCompleteCanvas()
        {
            canvasSuccess.DOFade(1f, 0.1f);
            yield return new WaitForSeconds(1);
            canvasSuccess.DOFade(0f, 0.1f);
        }
    }
}
