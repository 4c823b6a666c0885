/*
 * Shows or hides the pause overlay, keeping its background image and text together, and starts
 * hidden with the text cleared. PauseController calls SetVisible whenever the pause state changes.
 */
using General;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Pause
{
    public class PauseScreenController : ValvotixMonoBehaviour
    {
        [SerializeField] private Image _background;
        [SerializeField] private Text _pauseText;

        public void SetVisible(bool visible)
        {
            _background.gameObject.SetActive(visible);
            _pauseText.gameObject.SetActive(visible);
        }

        protected override void Awake()
        {
            base.Awake();

            SetVisible(false);
            _pauseText.text = string.Empty;
        }
    }
}
