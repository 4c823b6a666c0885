/*
 * Renders one numbered challenge-level button and forwards its clicks to the enclosing
 * ChallengeLevelSelect. The parent assigns each button its level number. The parent also pushes a
 * ChallengeButtonState, which sets the border, colours, lock icon and whether the button can be
 * clicked.
 */
using Jaltador.Serializable;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.PlayScreen
{
    public class ChallengeLevelButton : global::General.ValvotixMonoBehaviour
    {
        [global::General.Attributes.GetComponent] private Button _button = default;
        [global::General.Attributes.GetComponent] private Image _buttonImage = default;
        [global::General.Attributes.GetComponent] private UI.General.MouseOverCursor _mouseOverCursor = default;

        [SerializeField] private TextMeshProUGUI _buttonText = default;
        [SerializeField] private Image _border = default;
        [SerializeField] private Image _lockIcon = default;
        private int _level;

        [SerializeField] private Color _unlockedButtonColor;
        [SerializeField] private Color _lockedButtonColor;
        [SerializeField] private Color _unlockedTextColor;
        [SerializeField] private Color _lockedTextColor;

        protected override void Awake()
        {
            base.Awake();
            _button.onClick.AddListener(ReportSelected);
        }

        public void SetLevel(int level)
        {
            _level = level;
            _buttonText.text = level.ToString();
        }

        /// <summary>
        /// Only Unselected buttons are interactable, so clicking the selected level or a locked one
        /// does nothing. LockedWithIcon uses the locked colours and also shows the lock icon; plain
        /// Locked shows no icon.
        /// </summary>
        public void SetButtonState(ChallengeButtonState state)
        {
            _border.gameObject.SetActive(state == ChallengeButtonState.Selected);
            var locked = state == ChallengeButtonState.Locked || state == ChallengeButtonState.LockedWithIcon;
            _buttonImage.color = locked ? _lockedButtonColor : _unlockedButtonColor;
            _buttonText.color = locked ? _lockedTextColor : _unlockedTextColor;
            _lockIcon.gameObject.SetActive(state == ChallengeButtonState.LockedWithIcon);
            var interactable = state == ChallengeButtonState.Unselected;
            _button.interactable = interactable;
            _mouseOverCursor.enabled = interactable;
        }

        /// <summary>
        /// The ChallengeLevelSelect is looked up among the parents on each click, so the button
        /// must sit somewhere beneath one in the hierarchy.
        /// </summary>
        private void ReportSelected()
        {
            GetComponentInParent<ChallengeLevelSelect>().SetSelectedLevel(_level);
        }
    }
}
