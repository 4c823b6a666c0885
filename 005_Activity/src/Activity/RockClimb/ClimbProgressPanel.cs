/*
 * Side panel holding four text entries (title, height climbed, gems, speed) that callers fill
 * through the exposed properties. Open and Close tween only the x scale, from whatever value it
 * currently has.
 */
using DG.Tweening;
using General;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.RockClimb
{
    /// <summary>
    /// Panel attached to side of play area during RockClimb that contains data about
    /// the player's climbing progression
    /// </summary>
    public class ClimbProgressPanel : ValvotixMonoBehaviour
    {
        [SerializeField] private ClimbProgressPanelData _titleData;
        [SerializeField] private ClimbProgressPanelData _heightClimbedData;
        [SerializeField] private ClimbProgressPanelData _gemsData;
        [SerializeField] private ClimbProgressPanelData _speedData;
        
        public ClimbProgressPanelData TitleData => _titleData;
        public ClimbProgressPanelData HeightClimbedData => _heightClimbedData;
        public ClimbProgressPanelData GemsData => _gemsData;
        public ClimbProgressPanelData SpeedData => _speedData;

        public void Open()
        {
            transform.DOScaleX(1, 0.5f).SetEase(Ease.OutBack);
        }

        public void Close()
        {
            transform.DOScaleX(0, 0.3f).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// This toggles the entries' GameObjects rather than the panel, so a closed panel stays at
        /// zero width either way.
        /// </summary>
        public void SetAllDataState(bool state)
        {
            _titleData.ShowData(state);
            _heightClimbedData.ShowData(state);
            _gemsData.ShowData(state);
            _speedData.ShowData(state);
        }
    }
}
