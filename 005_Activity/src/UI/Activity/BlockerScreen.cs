/*
 * Covers the screen with an opaque, click-blocking canvas group after a scene reload, when
 * SceneFlowManager asks for it. It waits until the scene's activity controller reports
 * ParametersLoaded, then fades out.
 */
using System.Collections;
using Activity;
using DG.Tweening;
using General;
using General.Attributes;
using General.Globals;
using SceneControllers;
using UnityEngine;
using CanvasGroup = UnityEngine.CanvasGroup;

namespace UI.Activity
{
    [RequireComponent(typeof(CanvasGroup))]
    public class BlockerScreen : ValvotixMonoBehaviour
    {
        [FindInScene] private BaseActivityController _gameControl;
        
        [GetComponent] private CanvasGroup _canvasGroup;

        protected override void Awake()
        {
            base.Awake();
            
            // When the flag is false, the blocker is invisible and lets clicks through from the
            // first frame.
            var blockerOn = Singleton<SceneFlowManager>.Instance.BlockScreenAfterReload;
            _canvasGroup.alpha = blockerOn ? 1 : 0;
            _canvasGroup.blocksRaycasts = blockerOn;
            
            if (blockerOn)
            {
                StartCoroutine(RunBlocker());
            }
        }

        private IEnumerator RunBlocker()
        {
            while (!_gameControl.ParametersLoaded)
            {
                yield return null;
            }
            // Waits one extra frame after the parameters load before uncovering the screen.
            yield return null;

            _canvasGroup.blocksRaycasts = false;
            // SetUpdate(true) runs the one-second fade on unscaled time, so it still plays when
            // Time.timeScale is 0.
            _canvasGroup.DOFade(0f, 1f).SetUpdate(true);
        }
    }
}
