using General;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// A toggle's background and title, switched between the selected and unselected colours as the toggle changes.
    /// </summary>
    /// <remarks>
    /// Its own component rather than code hung off <see cref="Toggle.onValueChanged"/>, so every prefab that uses it gets the behaviour for nothing.
    /// </remarks>
    [RequireComponent(typeof(Toggle))]
    public class HomeScreenToggleView : ValvotixMonoBehaviour
    {
        [Tooltip("The pill behind the label. Any Graphic - the toggles use a ProceduralImage.")]
        [SerializeField]
        private Graphic _background;

        [SerializeField]
        private TMP_Text _title;

        [Header("Selected")]
        [SerializeField]
        private Color _selectedBackground = new Color(0.078431375f, 0.14901961f, 0.36862746f);

        [SerializeField]
        private Color _selectedTitle = Color.white;

        [Header("Unselected")]
        [SerializeField]
        private Color _unselectedBackground = new Color(0.9294118f, 0.9490197f, 0.9725491f);

        [SerializeField]
        private Color _unselectedTitle = new Color(0.078431375f, 0.14901961f, 0.36862746f);

        private Toggle _toggle;

        protected override void Awake()
        {
            base.Awake();

            _toggle = GetComponent<Toggle>();
            // The listener is never removed; it lives as long as the toggle, which is on the same
            // object.
            _toggle.onValueChanged.AddListener(Apply);
        }

        private void OnEnable()
        {
            // Re-applied on enable, because changes made while disabled did not reach the colours.
            Apply(_toggle.isOn);
        }

        private void Apply(bool isOn)
        {
            _background.color = isOn ? _selectedBackground : _unselectedBackground;
            _title.color = isOn ? _selectedTitle : _unselectedTitle;
        }
    }
}
