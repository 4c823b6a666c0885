/*
 * A status badge for a list row. SetTagState maps a TagState to background, border, icon and text
 * colours and a localization term, or hides the whole badge for None. The state is kept in _state,
 * so GetTagState can return it and Awake can re-apply it when the object first wakes.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace UI.Admin
{
    public class AdminPatientButtonTag : global::General.ValvotixMonoBehaviour
    {
        public enum TagState
        {
            None,
            Deactivated,
            Invited,
            LoginActive
        }

        [SerializeField] private Image _background;
        [SerializeField] private ProceduralImage _border;
        [SerializeField] private Image _icon;
        [SerializeField] private Localize _textLocalizer;
        [SerializeField] private TextMeshProUGUI _text;

        [SerializeField] private Sprite _spriteDeactivated;
        [SerializeField] private Sprite _spriteInvited;
        [SerializeField] private Sprite _spriteLoginActive;

        /// <summary>
        /// Channels are written as 0–255 values and divided by this to reach Unity's 0–1 range,
        /// e.g. 253 / 255 ≈ 0.992.
        /// </summary>
        private const float MaxRGB = 255f;
        private TagState _state;

        protected override void Awake()
        {
            base.Awake();
            // This fallback runs before SetTagState, so a state other than None, set while the tag
            // was inactive with no Localize assigned, writes its term to the text's Localize.
            if (_textLocalizer == null && _text != null)
            {
                _textLocalizer = _text.GetComponent<Localize>();
            }

            SetTagState(_state);
        }

        public void SetTagState(TagState state)
        {
            _state = state;

            // Returning early for None skips the colour and term writes, so a hidden badge keeps
            // its last look.
            if (state == TagState.None)
            {
                gameObject.SetActive(false);
                return;
            }

            // Activating an inactive badge can run its Awake, which calls this method again. That
            // second call reads _state, which is why _state is stored before this line.
            gameObject.SetActive(true);

            Color bgColor = Color.white;
            Color borderColor = Color.white;
            Sprite tagIcon = null;
            string terminology = string.Empty;

            switch (state)
            {
                case TagState.Deactivated:
                    bgColor = new Color(253 / MaxRGB, 233 / MaxRGB, 241 / MaxRGB);
                    borderColor = new Color(235 / MaxRGB, 44 / MaxRGB, 113 / MaxRGB);
                    tagIcon = _spriteDeactivated;
                    terminology = "Admin/UserList/StatusDeactivated";
                    break;
                case TagState.Invited:
                    bgColor = new Color(234 / MaxRGB, 236 / MaxRGB, 251 / MaxRGB);
                    borderColor = new Color(49 / MaxRGB, 88 / MaxRGB, 228 / MaxRGB);
                    tagIcon = _spriteInvited;
                    terminology = "Admin/UserList/StatusInvited";
                    break;
                case TagState.LoginActive:
                    bgColor = new Color(229 / MaxRGB, 248 / MaxRGB, 235 / MaxRGB);
                    borderColor = new Color(51 / MaxRGB, 164 / MaxRGB, 72 / MaxRGB);
                    tagIcon = _spriteLoginActive;
                    terminology = "Admin/UserList/StatusActive";
                    break;
                // Reached only by a value outside the enum. The defaults then apply: white
                // colours, no icon and an empty term.
                default:
                    Debug.LogError($"Unexpected: {state}");
                    break;
            }

            _background.color = bgColor;
            _border.color = borderColor;
            _icon.sprite = tagIcon;
            _icon.color = borderColor;
            _text.color = borderColor;
            // The term goes through the Localize component, so the visible string comes from the
            // localization lookup rather than being written to _text.
            _textLocalizer.Term = terminology;
        }

        public TagState GetTagState()
        {
            return _state;
        }
    }
}
