/*
 * Runs the cycling intro. The intro camera jumps to a fixed start position, and a prepare prompt
 * shows until the activity controller reports Prepared. The camera then tweens over 7 seconds to
 * the game camera's position and rotation, and OnIntroComplete fires when the rotation tween ends.
 */
using System.Collections;
using Activity.Cycling.Controllers;
using Activity.General;
using DG.Tweening;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class CyclingInitialCamera : InitialCameraStandard
    {
        [FindInScene]
        private CyclingActivityController _gameControl;
        [FindInScene]
        private PrepareUI _prepareUI;
        private readonly Vector3 firstPosition = new Vector3(0.45f, 7.67f, -3.51f);
        public override void ShowIntro()
        {
            _initialCamera.transform.position = firstPosition;
            StartCoroutine(CheckForPrepareComplete());
        }
        private IEnumerator CheckForPrepareComplete()
        {
            _prepareUI.EnablePrepareText();
            // Polls once per frame, so the intro waits as long as Prepared stays false.
            while (!_gameControl.Prepared)
            {
                yield return null;
            }
            _prepareUI.Disable();
            FinishIntro();
        }
        private void FinishIntro()
        {
            // SetUpdate(true) runs these tweens on unscaled time, so they still advance when
            // Time.timeScale is zero.
            _initialCamera.transform.DOLocalMove(firstPosition, 7).SetUpdate(true).SetEase(Ease.InOutSine);
            _initialCamera.transform.DOMove(_gameCamera.transform.position, 7).SetUpdate(true).SetEase(Ease.InOutSine);
            _initialCamera.transform.DORotateQuaternion(_gameCamera.transform.rotation, 7).SetUpdate(true)
                .SetEase(Ease.InOutSine).OnComplete(OnIntroComplete);
        }
    }
}
