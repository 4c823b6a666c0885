using DG.Tweening;
using General;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.RockClimb
{
    /// <summary>
    /// Progress meter for indicating the completion of a mountain in RockClimb climbing
    /// </summary>
    public class ClimbProgressChunk : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Meter drawn through the Image fill amount, from 0 (empty) to 1 (full).
        /// </summary>
        [SerializeField] private Image _progressMeter;
        [SerializeField] private Text _mountainHeightText;
        
        private Mountain _connectedMountain;
        private float _progressPercent;

        protected override void Start()
        {
            base.Start();
            ClearProgress();
            
            _mountainHeightText.text = "";
        }

        public void ConnectMountain(Mountain m)
        {
            // The height is rounded to whole meters, so a height of 42.6 shows as "43m".
            _mountainHeightText.text = m.GetTotalHeight().ToString("0") + "m";
            _connectedMountain = m;
        }

        public float GetProgressPercent()
        {
            return _progressPercent;
        }

        public void FillProgress()
        {
            // Completes any running fill tween so the fill to 1 starts from its final value.
            _progressMeter.DOComplete();
            _progressMeter.DOFillAmount(1, 0.3f).SetEase(Ease.OutCubic);
            // Shows the full height over itself, for example "43/43m". This needs a connected
            // mountain or it throws.
            _mountainHeightText.text = _connectedMountain.GetTotalHeight()
                .ToString("0") + "/" + _connectedMountain.GetTotalHeight().ToString("0") + "m";
        }

        /// <summary>
        /// By default the meter empties at once. Pass animate to tween it down instead.
        /// </summary>
        public void ClearProgress(bool animate = false)
        {
            _progressMeter.DOComplete();

            if (animate)
            {
                _progressMeter.DOFillAmount(0, 0.3f).SetEase(Ease.OutCubic);
            }
            else
            {
                _progressMeter.fillAmount = 0;
            }
        }

        public void Show(bool state)
        {
            gameObject.SetActive(state);
        }

        public void EraseMountainData()
        {
            _mountainHeightText.text = "";
        }

        public void UpdateProgress(float yPosition)
        {
            // I know I will forget how I got this, so here's a brief explanation in words:
            // The progress percent is take as the percent of progression inside the total vertical 
            // distance of the mountain. The vertical distance of the mountain is determined as the 
            // distance between the middle of its bottom and top platform. 
            
            // Get Y position of the starting platform, the actual bottom of the mountain
            float bottomY = _connectedMountain.GetMountainBottom().StartLedge.transform.position.y;
            // Find total vertical height 
            float totalHeight = _connectedMountain.GetMountainTop().StartLedge.transform.position.y - bottomY;
            
            // Height above the bottom ledge. For example, a player at y 25 with the bottom at 10
            // gives 15.
            float yPosStarted0 = yPosition - bottomY;

            // Because I, again, clearly do not know remember math, yPosStarted0 is how high the player's 
            // Y position is from the starting Y position, with 0 being the starting Y Position.
            // Therefore, get progress percent as a decimal between 0 and 1 by dividing yPos0 by total height
            float progressPercent = yPosStarted0 / totalHeight;
            
            _progressPercent = progressPercent;
            
            // The Image fill amount itself clamps to 0..1, but the stored percent keeps the raw
            // value.
            _progressMeter.fillAmount = progressPercent;

            // The numerator is measured between ledges while the denominator comes from
            // GetTotalHeight, so the two can differ.
            _mountainHeightText.text = yPosStarted0.ToString("0") + "/" +
                                       _connectedMountain.GetTotalHeight().ToString("0") + "m";
        }
    }
}
