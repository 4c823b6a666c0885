using General;
using General.Mountains;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Shows the climb's path behind the home screen only while the mountain panel has the
    /// stage, and refreshes the mountain each time that panel takes it.
    /// </summary>
    public class HomeScreenMountainBackdrop : ValvotixMonoBehaviour
    {
        [SerializeField] private HomeScreenRootPanel _homeScreen;

        [SerializeField] private MountainDisplayManager _display;

        [Tooltip("Seconds the path takes to fade in and out as the mountain panel takes and loses the stage.")]
        [SerializeField] private float _pathFadeDuration = 0.3f;

        private void OnEnable()
        {
            // Applied once on enable as well, so the path matches whichever panel already has the
            // stage.
            _homeScreen.PanelFocused += HandlePanelFocused;
            HandlePanelFocused(_homeScreen.FocusedPanel);
        }

        private void OnDisable()
        {
            _homeScreen.PanelFocused -= HandlePanelFocused;
        }

        private void HandlePanelFocused(HomePanelId id)
        {
            var onMountain = id == HomePanelId.Mountain;

            // Refreshed only on the mountain panel, so it is current each time the panel takes the
            // stage.
            if (onMountain)
                _display.RefreshCurrentMountain();

            // The path fades rather than vanishing with the click.
            _display.SetPathVisible(onMountain, _pathFadeDuration);
        }
    }
}
