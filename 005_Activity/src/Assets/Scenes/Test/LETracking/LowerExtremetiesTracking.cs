/*
 * Each frame, shows the live left and right hip, knee and ankle positions from the InputManager
 * skeleton in debug text fields. It also holds pose checks that compare joint heights against
 * serialized thresholds. Each check adds frame time to one shared timer while its condition holds,
 * and zeroes the timer when the condition fails. Once the timer reaches minimumTimeToHoldPose, the
 * check calls CompleteTask, which briefly fades in a success canvas, and then zeroes the timer
 * again.
 */
using System.Collections;
using TMPro;
using DG.Tweening;
using General;
using InputValvotix;
using InputValvotix.MoveNet;
using UnityEngine;
using Globals = General.Globals;

namespace Assets.Scenes.Test.LETracking
{
    public class LowerExtremetiesTracking : General.ValvotixMonoBehaviour
    {
        [SerializeField] private float minimumDistanceTrackKnee = 0.2f;
        [SerializeField] private float minimumTimeToHoldPose = 0.5f;
        [SerializeField] private float minimumDistanceExtension = 0.1f;
        [SerializeField] private float minimumDistanceSingleLeg = 0.3f;
        /// <summary>
        /// Needs at least seven entries: Update fills indices 0 to 5, and the knee checks write
        /// their measured gap to index 6.
        /// </summary>
        [SerializeField] private TextMeshProUGUI[] debugs;
        [SerializeField] private CanvasGroup canvasSuccess;
        /// <summary>
        /// Seconds the current pose has been held, shared by all three checks, so running two
        /// checks in the same frames would add both into one hold time.
        /// </summary>
        private float timer;

        protected override void Start()
        {
            base.Start();
            // Starts hidden, so the success canvas is only visible while ShowCompleteCanvas fades
            // it in.
            canvasSuccess.alpha = 0;
        }

        private void Update()
        {
            debugs[0].text = "Hip = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.HipLeft);
            debugs[1].text = "Knee = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.KneeLeft);
            debugs[2].text = "Ankle = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.AnkleLeft);
            debugs[3].text = "Hip = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.HipRight);
            debugs[4].text = "Knee = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.KneeRight);
            debugs[5].text = "Ankle = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.AnkleRight);
        }

        private void TrackHipExtension()
        {
        }

        private void TrackSingleLegStance()
        {
            var kneeLeftPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.KneeLeft);
            var ankleLeftPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.AnkleLeft);
            var kneeRightPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.KneeRight);
            var ankleRightPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.AnkleRight);

            // A y at or below -1 on any of the four joints skips the frame without touching timer,
            // so such frames neither count toward nor break a hold in progress.
            if(kneeLeftPos.y <= -1f || ankleLeftPos.y <= -1f || ankleRightPos.y <= -1f || kneeRightPos.y <= -1f)
            {
                return;
            }

            // Counts only when the left ankle y exceeds the right ankle y by more than
            // minimumDistanceSingleLeg: with the 0.3 default, left 0.5 and right 0.1 pass (0.2 >
            // 0.1), but left 0.35 and right 0.1 do not (0.05).
            if(ankleLeftPos.y - minimumDistanceSingleLeg > ankleRightPos.y)
            {
                // At a steady 60 frames per second each frame adds about 0.017 s, so the 0.5 s
                // default hold takes about 30 consecutive passing frames.
                timer += Time.deltaTime;
                if(timer >= minimumTimeToHoldPose)
                {
                    CompleteTask();
                    // Zeroing after completion means the pose must be held for another full period
                    // before the next success.
                    timer = 0;
                }
            }
            else
            {
                timer = 0;
            }
        }

        private void TrackKneeExtension()
        {
            var kneeLeftPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.KneeLeft);
            var ankleLeftPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.AnkleLeft);

            // Written before the guard below, so the text still updates on frames that the guard
            // skips.
            debugs[6].text = Mathf.Abs(kneeLeftPos.y - ankleLeftPos.y).ToString("0.0");

            if(kneeLeftPos.y <= -1f || ankleLeftPos.y <= -1f)
            {
                return;
            }

            // Passes when the knee and ankle heights are within minimumDistanceExtension of each
            // other, for example 0.05 apart with the 0.1 default.
            if(Mathf.Abs(kneeLeftPos.y - ankleLeftPos.y) < minimumDistanceExtension)
            {
                timer += Time.deltaTime;
                if(timer >= minimumTimeToHoldPose)
                {
                    CompleteTask();
                    timer = 0;
                }
            }
            else
            {
                timer = 0;
            }
        }

        private void TrackKneeRaiseSitting()
        {
            var ankleLeftPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.AnkleLeft);
            var ankleRightPos = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.AnkleRight);

            debugs[6].text = Mathf.Abs(ankleLeftPos.y - ankleRightPos.y).ToString("0.0");

            // Has no -1 guard and uses the absolute gap, so either ankle being higher by at least
            // minimumDistanceTrackKnee counts.
            if(Mathf.Abs(ankleLeftPos.y - ankleRightPos.y) >= minimumDistanceTrackKnee)
            {
                timer += Time.deltaTime;
                if(timer >= minimumTimeToHoldPose)
                {
                    CompleteTask();
                    timer = 0;
                }
            }
            else
            {
                timer = 0;
            }
        }

        private void CompleteTask()
        {
            StartCoroutine(ShowCompleteCanvas());
        }

        private IEnumerator ShowCompleteCanvas()
        {
            // Fades in over 0.1 s, waits one second, then fades out; a second completion within
            // that span starts another coroutine alongside this one.
            DG.Tweening.DOTweenModuleUI.DOFade(canvasSuccess, 1, 0.1f);
            yield return new WaitForSeconds(1);
            DG.Tweening.DOTweenModuleUI.DOFade(canvasSuccess, 0, 0.1f);
        }
    }
}
