using System.Collections;
using General.UnityUtilities;
using UnityEngine;

namespace Activity.General
{
    /// <summary>
    /// Fades the renderers under this object, e.g. a climber fading out while it falls, or a player
    /// turning see-through while it hides the ball. UpdateFade is called each frame and moves the
    /// alpha toward its target at the given speed per second; AsyncFade reaches the target over a
    /// set time.
    /// </summary>
    public class MeshAlphaControl : MonoBehaviour
    {
        private float _alpha = 1f;
        private Coroutine _fadeCoroutine;

        public float Alpha => _alpha;

        public void UpdateFade(float targetAlpha, float speed)
        {
            if (Mathf.Approximately(_alpha, targetAlpha))
            {
                return;
            }

            SetAlpha(Mathf.MoveTowards(_alpha, targetAlpha, speed * Time.deltaTime));
        }

        public void AsyncFade(float targetAlpha, float duration)
        {
            if (_fadeCoroutine != null)
            {
                StopCoroutine(_fadeCoroutine);
            }

            _fadeCoroutine = StartCoroutine(Fade(targetAlpha, duration));
        }

        private IEnumerator Fade(float targetAlpha, float duration)
        {
            float start = _alpha;
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                SetAlpha(Mathf.Lerp(start, targetAlpha, t / duration));
                yield return null;
            }

            SetAlpha(targetAlpha);
            _fadeCoroutine = null;
        }

        private void SetAlpha(float alpha)
        {
            _alpha = alpha;
            UnityHelper.SetAlpha(gameObject, alpha);
        }
    }
}
