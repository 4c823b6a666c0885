/*
 * Shows the current program module's tile image as a background whose CanvasGroup fades in and
 * out.
 */
using DG.Tweening;
using General;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace Activity.General
{
    public class GameImageBackground : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private ActivityDataList _activityData;
        [SerializeField] private Image _gameImage;

        private void OnEnable()
        {
            // Refreshed on each enable, so the sprite matches the module that is current at that
            // moment.
            ActivityTileData data = _activityData.GetDataForModule(Globals.Singleton<global::General.ProgramLoader.ProgramManager>.Instance.CurrentModule.Type);
            _gameImage.sprite = data.ActivityTileImage;
        }

        public void ShowGameImage(float duration)
        {
            // Killing the running fade first lets a new fade start from the current alpha;
            // SetUpdate(true) makes the fade ignore time scale.
            _canvasGroup.DOKill();
            _canvasGroup.DOFade(1f, duration).SetUpdate(true);
        }

        public void HideGameImage(float duration)
        {
            _canvasGroup.DOKill();
            _canvasGroup.DOFade(0f, duration).SetUpdate(true);
        }
    }
}
