/*
 * Wraps a CanvasGroupController to drive a full-screen transition overlay. The overlay starts
 * fully opaque in Awake, and callers can fade it in or out, or set its alpha directly. IsFading
 * reports whether a fade started here is still running.
 */
using UnityEngine;

namespace UI.Activity
{
    [RequireComponent(typeof(CanvasGroupController))]
    public class TransitionScreenController : MonoBehaviour
    {
        private CanvasGroupController _canvasGroupController;
        private bool _isFading;

        private void Awake()
        {
            _canvasGroupController = GetComponent<CanvasGroupController>();
            
            // Starts fully opaque, so the scene is hidden until FadeOut is called.
            _canvasGroupController.SetAlpha(1f);
            _isFading = false;
        }

        public void FadeIn(float fadeTime)
        {
            _canvasGroupController.FadeTo(1f, fadeTime, 0f, SetFadeComplete);
            // Stays true from this call until the controller invokes SetFadeComplete.
            _isFading = true;
        }

        public void FadeOut(float fadeTime)
        {
            _canvasGroupController.FadeTo(0f, fadeTime, 0f, SetFadeComplete);
            _isFading = true;
        }

        public void SetBackgroundAlpha(float alpha)
        {
            // Sets the alpha immediately and does not change _isFading.
            _canvasGroupController.SetAlpha(alpha);
        }

        public bool IsFading()
        {
            return _isFading;
        }

        private void SetFadeComplete()
        {
            _isFading = false;
        }
    }
}
