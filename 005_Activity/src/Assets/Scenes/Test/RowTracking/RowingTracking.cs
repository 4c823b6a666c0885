/*
 * Watches the left arm's tracked joints every frame and shows a brief success overlay each time a
 * rowing pull position is held long enough. Update writes the raw wrist, elbow and shoulder
 * positions of both arms to debug labels and then calls TrackRowing. TrackRowing reads only the
 * left-arm joints. It builds up a hold timer across frames and calls CompleteTask when the timer
 * reaches minimumTimeToHoldPose. CompleteTask starts a coroutine that fades the success canvas in
 * and back out.
 */
using System.Collections;
using System.Globalization;
using DG.Tweening;
using General;
using General.Globals;
using InputValvotix;
using InputValvotix.MoveNet;
using TMPro;
using UnityEngine;
using Globals = General.Globals;

namespace Assets.Scenes.Test.RowTracking
{
    public class RowingTracking : ValvotixMonoBehaviour
    {

        /// <summary>
        /// Needs at least seven labels: slots 0 to 5 show joint positions and slot 6 shows the
        /// elbow-to-shoulder margin.
        /// </summary>
        [SerializeField] private TextMeshProUGUI[] debugs;
        [SerializeField] private CanvasGroup canvasSuccess;

        [SerializeField]
        private float minimumTimeToHoldPose = 0.5f;

        /// <summary>
        /// Seconds the pose has been held without a break, in scaled time; any frame that fails a
        /// check sets it back to zero.
        /// </summary>
        private float timer = 0;

        protected override void Start()
        {
            base.Start();
            canvasSuccess.alpha = 0;
        }

        private void Update()
        {
            debugs[0].text = "Left Wrist = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.WristLeft);
            debugs[1].text = "Left Elbow = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ElbowLeft);
            debugs[2].text = "Left Shoulder = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderLeft);

            debugs[3].text = "Right Wrist = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.WristRight);
            debugs[4].text = "Right Elbow = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ElbowRight);
            debugs[5].text = "Right Shoulder = " + Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderRight);

            TrackRowing();
        }

        private void TrackRowing()
        {
            var wristLeft = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.WristLeft);
            var elbowLeft = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ElbowLeft);
            var shoulderLeft = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderLeft);
            var wristRight = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.WristRight);
            var elbowRight = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ElbowRight);
            var shoulderRight = Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(BodyPart.ShoulderRight);

            // Shows how far the elbow, shifted by 0.2, sits from the shoulder on x, so the margin
            // for the check below can be watched live.
            debugs[6].text = Mathf.Abs(elbowLeft.x + 0.2f - shoulderLeft.x).ToString(CultureInfo.InvariantCulture);

            // Forearm roughly level: the wrist must be within 0.2 of the elbow vertically.
            if (Mathf.Abs(wristLeft.y - elbowLeft.y) <= 0.2f)
            {
                // Elbow pulled back past the shoulder by at least 0.2 on x; for example elbow 0.1
                // and shoulder 0.35 gives 0.3 <= 0.35 and passes, while elbow 0.2 gives 0.4 and
                // resets the timer.
                if (elbowLeft.x + 0.2f <= shoulderLeft.x)
                {
                    timer += Time.deltaTime;
                    if (timer >= minimumTimeToHoldPose)
                    {
                        CompleteTask();

                        // Resetting here means a pose held still fires again every
                        // minimumTimeToHoldPose seconds (0.5 by default).
                        timer = 0;
                    }

                }
                else
                {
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
            // Fades in over 0.1 s, keeps the overlay up for one second of scaled time, then fades
            // out over 0.1 s.
            canvasSuccess.DOFade(1f, 0.1f);
            yield return new WaitForSeconds(1);
            canvasSuccess.DOFade(0f, 0.1f);
        }
    }
}
