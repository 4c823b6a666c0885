/*
 * Fades a CanvasGroup with DOTween. When HideCanvasOnZeroAlpha is set, the object is moved far
 * off-screen once fully transparent, and raycast blocking is turned off. It is moved back before
 * any fade starts. In FadeTo, a zero time applies the alpha at once and runs the callback
 * immediately. Any other time starts a tween whose completion runs the stored callback once and
 * then clears it. A fade to zero with no callback of its own is given the hide-from-scene step as
 * its callback.
 */
using System;
using General;
using DG.Tweening;
using UnityEngine;

//THIS SCRIPT RESIDES ON A CANVAS GROUP!

namespace UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupController : ValvotixMonoBehaviour
    {
        private CanvasGroup _canvasGroup;
        private CanvasGroup Group
        {
            get
            {
                if (!_canvasGroup)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }

                return _canvasGroup;
            }
        }
        
        [Tooltip("Move the canvas off the scene when alpha is 0")]
        public bool HideCanvasOnZeroAlpha = true;
        private bool _isHiddenFromScene = false;
        private const float HideFromSceneOffset = 20000;

        protected override void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            base.Awake();
            // An object that starts transparent is hidden from the scene at startup through an
            // instant fade.
            if (HideCanvasOnZeroAlpha && Group.alpha <= 0)
            {
                FadeTo(0, 0);
            }
        }

        public void SetAlpha(float alpha)
        {
            Group.alpha = alpha;
        }

        public float GetAlpha()
        {
            return Group.alpha;
        }

        private void SetFade(float from, float to, float time, float delay, Action onComplete)
        {
            _canvasGroup.DOKill();
            _canvasGroup.alpha = from;
            // Removes a pending hide left by an earlier fade-out, so a newer fade is not followed
            // by an off-screen move.
            OnFadeCompleteAction -= HideCanvasAfterTween;
            OnFadeCompleteAction += onComplete;
            _canvasGroup.DOFade(to, time).SetDelay(delay).OnComplete(OnFadeComplete);
        }

        /// <summary>
        /// Multicast callback for the current fade; OnFadeComplete invokes it and then clears it,
        /// so each callback runs at most once.
        /// </summary>
        private Action OnFadeCompleteAction;
        private void OnFadeComplete()
        {
            if (OnFadeCompleteAction != null)
            {
                OnFadeCompleteAction();
                OnFadeCompleteAction = null;
            }
        }

        public void FadeTo(float alpha, float time, float delay = 0, Action onComplete = null)
        {
            if (time <= 0)
            {
                Group.DOKill();
                Group.alpha = alpha;
                HideCanvasInScene(alpha <= 0);
                OnFadeCompleteAction -= HideCanvasAfterTween;
                OnFadeCompleteAction += onComplete;
                OnFadeComplete();
                return;
            }

            if (onComplete == null && alpha <= 0)
            {
                onComplete = HideCanvasAfterTween;
            }

            // The position is restored first so that a fade-in happens on screen.
            HideCanvasInScene(false);
            SetFade(Group.alpha, alpha, time, delay, onComplete);
        }

        private void HideCanvasInScene(bool hide)
        {
            // _isHiddenFromScene guards the move, so the 20000-unit shift is applied only on an
            // actual change of state.
            if (!HideCanvasOnZeroAlpha || _isHiddenFromScene == hide)
                return;

            _isHiddenFromScene = hide;
            var offset = HideFromSceneOffset * (hide ? -1 : 1);
            var rt = gameObject.GetComponent<RectTransform>();
            // UI objects are shifted through anchoredPosition; others are moved with a transform
            // translation.
            if (rt)
            {
                rt.anchoredPosition += new Vector2(0, offset);
            }
            else
            {
                gameObject.transform.Translate(0, offset, 0);
            }

            GetComponent<CanvasGroup>().blocksRaycasts = !hide;
        }

        private void HideCanvasAfterTween()
        {
            HideCanvasInScene(true);
        }
    }
}
