using DG.Tweening;
using UnityEngine;

namespace Activity.General.EndOfGameUI
{
    /// <summary>
    /// The "new personal best" badge of a summary row: hidden by Prepare, popped in by
    /// ShowPersonalBestAnimation. Runs on unscaled time like the rest of the summary.
    /// </summary>
    public class PersonalBestAnimation : MonoBehaviour
    {
        private const float PopTime = 0.4f;

        public void Prepare()
        {
            gameObject.SetActive(false);
        }

        public void ShowPersonalBestAnimation()
        {
            gameObject.SetActive(true);
            transform.DOScale(Vector3.one, PopTime).From(Vector3.zero).SetEase(Ease.OutBack).SetUpdate(true);
        }
    }
}
