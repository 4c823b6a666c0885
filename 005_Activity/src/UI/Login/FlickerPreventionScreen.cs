/*
 * Shows a covering image as soon as the object wakes, then after the first frame ends fades it to
 * transparent white over 0.1 seconds with a DOTween colour tween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Login
{
    public class FlickerPreventionScreen : global::General.ValvotixMonoBehaviour
    {
        [SerializeField] private Image _image;

        protected override void Awake()
        {
            base.Awake();
            _image.enabled = true;

            StartCoroutine(DelayedFadeOut());
        }

        private System.Collections.IEnumerator DelayedFadeOut()
        {
            yield return new WaitForEndOfFrame();
            Debug.Log("Fading out FlickerPreventionScreen");
            _image.DOColor(new Color(1f, 1f, 1f, 0f), 0.1f);
        }
    }
}
