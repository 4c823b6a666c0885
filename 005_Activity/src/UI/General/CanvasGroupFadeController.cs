/*
 * Shows and hides a CanvasGroup by tweening its alpha with DOTween, optionally ignoring
 * Time.timeScale, and raises OnShowComplete or OnHideComplete when a tween ends. Show activates
 * the object, restores the raycast blocking captured in Awake and fades to 1. Hide fades to 0,
 * then turns off raycast blocking and, depending on HideCompleteAction, deactivates the object.
 * Each call kills the running tween first, so only the latest request completes.
 */
using System;
using General.Attributes;
using DG.Tweening;
using UnityEngine;

namespace UI.General
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupFadeController : global::General.ValvotixMonoBehaviour
    {
        public enum OnCompleteAction
        {
            DoNothing,
            DisableGameObject,
        }
        
        #region public fields and public events

        /// <summary>
        /// Both events start with an empty delegate so they can be raised without a null check.
        /// </summary>
        public event Action OnHideComplete = () => { }; // Called after hide/fade happens
        
        public event Action OnShowComplete = () => { }; // Called after show/fade happens
        #endregion
        
        #region private fields and serialized fields
        
        [GetComponent] 
        private CanvasGroup _canvasGroup;
        [SerializeField] 
        private OnCompleteAction _hideCompleteAction = OnCompleteAction.DisableGameObject;
        [SerializeField] 
        private bool _startHidden = true;
        [SerializeField] private bool _ignoreTimeScale;
        
        /// <summary>
        /// Raycast blocking as it was in Awake; Show restores it because the hide handler turns it
        /// off.
        /// </summary>
        private bool _initialBlocksRaycasts;
        private Tweener _tweener;
        #endregion

        public const float DefaultTransitionTime = 0.3f;
        
        #region public properties
        
        public CanvasGroupFadeController.OnCompleteAction HideCompleteAction
        {
            get => _hideCompleteAction;
            set => _hideCompleteAction = value;
        }
        
        /// <summary>
        /// Any alpha above 0 counts as visible, including partway through a fade.
        /// </summary>
        public bool IsVisible       => _canvasGroup.alpha > 0;
        public bool IsFullyVisible  => Mathf.Approximately(_canvasGroup.alpha, 1.0f);

        #endregion

        #region public methods

        private void OnHideComplete_handler(bool disableGameObject)
        {
            _canvasGroup.blocksRaycasts = false;
            if (disableGameObject)
            {
                SetGameObjectActive(false);
            }

            OnHideComplete();
        }

        public void Show(float transitionTime = DefaultTransitionTime)
        {
            KillTweenIfActive();
            _canvasGroup.blocksRaycasts = _initialBlocksRaycasts;
            SetGameObjectActive(true);
            TweenCallback onComplete = () =>
            {
                OnShowComplete();
            };
            // Fades from the current alpha, so a Show after a partial Hide continues from there;
            // ShowImmediately passes 0, so its end is still reported through the tween callback.
            _tweener = _canvasGroup.DOFade(1.0f, transitionTime).OnComplete(onComplete).SetUpdate(_ignoreTimeScale);
        }

        public void ShowImmediately()
        {
            Show(0);
        }

        public void HideImmediately()
        {
            Hide(0, 0);
        }
        
        public void Hide(float transitionTime = DefaultTransitionTime, float delay = 0)
        {
            bool disableGameObjectOnComplete;
            KillTweenIfActive();
            // A zero-time hide sets the alpha at once, while the handler and event still run from
            // the tween's completion.
            if (Mathf.Approximately(transitionTime, 0))
            {
                _canvasGroup.alpha = 0;
            }
            switch (HideCompleteAction)
            {
                case OnCompleteAction.DoNothing:
                    disableGameObjectOnComplete = false;
                    break;
                case OnCompleteAction.DisableGameObject:
                    disableGameObjectOnComplete = true;
                    break;
                default:
                    // Only the two defined enum values are handled; any other value cast into the
                    // enum throws.
                    throw new ArgumentOutOfRangeException();
            }
            TweenCallback onComplete = () =>
            {
                OnHideComplete_handler(disableGameObjectOnComplete);
            };
            _tweener = _canvasGroup.DOFade(0.0f, transitionTime).SetDelay(delay).OnComplete(onComplete).SetUpdate(_ignoreTimeScale);
        }

        private void SetGameObjectActive(bool active)
        {
            gameObject.SetActive(active);
        }
        #endregion
        
        #region UnityCallbacks

        protected override void Awake()
        {
            base.Awake();
            _initialBlocksRaycasts = _canvasGroup.blocksRaycasts;
        }

        protected override void Start()
        {
            base.Start();
            // A Show or Hide called before Start leaves _tweener set, which skips the startup hide
            // so that call is not overridden.
            bool kill = _tweener != null;
            if (_startHidden && !kill)
            {
                HideImmediately();
            }
        }

        private void OnDestroy()
        {
            KillTweenIfActive();
        }

        #endregion

        private void KillTweenIfActive()
        {
            if (_tweener != null && _tweener.IsActive())
            {
                // Kill(false) stops the tween without firing OnComplete, so a replaced Show or
                // Hide never raises its event.
                _tweener.Kill(false);
                _tweener = null;
            }
        }
    }
}
