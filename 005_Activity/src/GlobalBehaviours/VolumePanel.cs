/*
 * Shows game and computer volume status icons inside a modal, using the mapping from the shared
 * VolumeButton so both stay consistent with the global button. Show and hide open or close the
 * modal only when the panel's active state differs, and the close button hides it.
 */
using General;
using General.Globals;
using InputValvotix.MoveNet;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.UI;

namespace GlobalBehaviours
{
    public class VolumePanel : ValvotixMonoBehaviour
    {
        public bool Visible => gameObject.activeSelf;

        [SerializeField] private Button _closePanelButton;

        /// <summary>
        /// Looked up on each access through the GlobalButtonSet singleton, so that singleton must
        /// exist whenever a sprite setter is called.
        /// </summary>
        private VolumeButton VolumeButton => Singleton<GlobalButtonSet>.Instance.VolumeButton;

        [SerializeField] private Image _gameVolumeStatus;

        [SerializeField] private Image _computerVolumeStatus;

        [SerializeField] private Modal _modal;

        protected override void Awake()
        {
            base.Awake();
            _closePanelButton.onClick.AddListener(HideVolumePanel);
        }

        public void SetComputerVolumeSprite(float volume)
        {
            _computerVolumeStatus.sprite = VolumeButton.GetSpriteForVolume(volume);
        }

        public void SetGameVolumeSprite(float volume)
        {
            _gameVolumeStatus.sprite = VolumeButton.GetSpriteForVolume(volume);
        }

        public void HideVolumePanel()
        {
            // An inactive object counts as already hidden, so Close is not called twice.
            if (!Visible) return;

            _modal.Close();
        }

        public void ShowVolumePanel()
        {
            if (Visible) return;

            _modal.Open();
        }

    }
}
