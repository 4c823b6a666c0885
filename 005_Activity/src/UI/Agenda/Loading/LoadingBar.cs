/*
 * Shows loading progress as a horizontal filled image. It starts empty and eases toward each new
 * progress value over 0.2 seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Agenda.Loading
{
    /// <summary>
    /// Uses a Filled image that is configured as 'horizontal' 
    /// </summary>
    public class LoadingBar : MonoBehaviour
    {
        [SerializeField] private Image _filledImage;

        private void Start()
        {
            Reset();
        }
        
        public void SetLoadingBarLength(float progress)
        {
            _filledImage.DOKill();
            _filledImage
                .DOFillAmount(progress, 0.2f);
        }

        public void Reset()
        {
            // The fill snaps to zero instead of tweening there.
            _filledImage.DOKill();
            _filledImage.fillAmount = 0;
        }
    }
}
