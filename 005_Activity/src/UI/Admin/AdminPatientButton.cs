/*
 * A selectable row for one user in an admin list. It shows the user's name masked until the row is
 * hovered or selected, a status tag, and a continue button that is visible only while the row's
 * toggle is on. SetPatientData stores the user, draws the text and derives the tag state from the
 * user's permission flags. Pointer events and toggle changes redraw the text from the shared
 * _hoveringOver and _isSelected flags. Init captures the highlight colour that GetAttention later
 * fades to, and guards itself so that Start and an explicit call don't add listeners twice.
 */
using System;
using DG.Tweening;
using General.Configuration;
using TMPro;
using UI.Admin;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Color = UnityEngine.Color;

namespace UI.Admin
{
    public class AdminPatientButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public User User { get; private set; }

        /// <summary>
        /// Read back from the tag after SetTagState, so it matches what the tag actually shows.
        /// </summary>
        [HideInInspector]
        public AdminPatientButtonTag.TagState UserStatus { get; private set; }

        [SerializeField] private TextMeshProUGUI _patientText;
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Button _continueButton;
        [SerializeField] private ProceduralImage _highlightImage;
        [SerializeField] private AdminPatientButtonTag _tag;

        /// <summary>
        /// _isSelected mirrors the toggle and _hoveringOver mirrors the pointer; if either is true,
        /// UpdateText shows the full name.
        /// </summary>
        private bool _isSelected;
        private bool _hoveringOver;

        /// <summary>
        /// _highlightCol keeps the image's authored colour; _transparent is that colour with alpha
        /// 0, the start and end point of the attention pulse.
        /// </summary>
        private Color _highlightCol;
        private Color _transparent;

        /// <summary>
        /// Starts as an empty lambda so that invoking it needs no null check when nothing has
        /// subscribed.
        /// </summary>
        public Action<AdminPatientButton> PatientButtonClicked = x => { };

        private bool _init;

        private void Start()
        {
            Init();
        }

        public void Init()
        {
            // Start and AdminPatientList.CreateButton both call Init, so this flag stops the
            // listeners from being registered a second time.
            if (_init)
            {
                return;
            }

            _highlightCol = _highlightImage.color;
            _transparent = _highlightCol;
            _transparent.a = 0;
            _highlightImage.color = _transparent;

            _continueButton.onClick.AddListener(ButtonClicked);
            _continueButton.gameObject.SetActive(_toggle.isOn);

            // Joins the nearest parent ToggleGroup, so turning one row on turns the others off.
            _toggle.group = GetComponentInParent<ToggleGroup>();
            _toggle.onValueChanged.AddListener(SetSelectedState);

            _init = true;
        }

        public void SetPatientData(User patientData)
        {
            User = patientData;
            UpdateText();

            _tag.SetTagState(DetermineStatus(patientData));
            UserStatus = _tag.GetTagState();
        }

        private void UpdateText()
        {
            // Example for an idle row: first name "Abcdefg" shows as "Abc****" and last name "Xyz"
            // shows as "Xy*".
            string firstName = (_hoveringOver || _isSelected) ? User.FirstName : GetTruncatedName(User.FirstName, 3);
            string lastName = (_hoveringOver || _isSelected) ? User.LastName : GetTruncatedName(User.LastName, 2);

            string internalIdString = "";

            // The bracketed ID is added only when the internal ID has non-whitespace content, so a
            // null or blank ID leaves it off.
            if (User.InternalID != null && User.InternalID.Trim().Length > 0)
            {
                internalIdString = "[" + User.InternalID + "]";
            }

            _patientText.text = lastName + ", " + firstName + " " + internalIdString;
        }

        private void ButtonClicked()
        {
            PatientButtonClicked(this);
        }

        private void SetSelectedState(bool isSelected)
        {
            _isSelected = isSelected;

            _continueButton.gameObject.SetActive(isSelected);
            // The selected toggle can't be clicked off again; it becomes clickable once the group
            // switches it off.
            _toggle.interactable = !isSelected;

            UpdateText();
        }

        private string GetTruncatedName(string name, int charactersShown)
        {
            // Keeps the length of the name: ("Xyz", 2) gives n = 2 and one '*', so "Xy*". A name
            // no longer than the limit is returned as is.
            int n = Mathf.Min(charactersShown, name.Length);
            string shownChars = new string(name.ToCharArray(0, n));

            int deltaCharacters = name.Length - n;
            string hiddenChars = "";

            if (deltaCharacters > 0)
            {
                hiddenChars = new string('*', deltaCharacters);
            }

            return shownChars + hiddenChars;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hoveringOver = true;
            UpdateText();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hoveringOver = false;
            UpdateText();
        }

        public void GetAttention(float delay = 0f)
        {
            Debug.Log("GEtting attention: " + _highlightCol);

            // Fades from transparent to the captured colour over 0.5 s after the delay, then waits
            // 0.5 s and fades back out over 1 s.
            _highlightImage.DOColor(_highlightCol, 0.5f).SetDelay(delay).From(_transparent)
                           .SetEase(Ease.OutFlash)
                           .OnComplete(() =>
                                       {
                                           _highlightImage.DOColor(_transparent, 1f)
                                                          .SetDelay(0.5f);
                                       });
        }

        private AdminPatientButtonTag.TagState DetermineStatus(User user)
        {
            // The checks run in this order, so a user with several flags gets the first match. If
            // no flag is set, the result is None, which hides the tag.
            if (user.CanDeleteAccount)
            {
                return AdminPatientButtonTag.TagState.Deactivated;
            }

            if (user.CanEditCredentials)
            {
                return AdminPatientButtonTag.TagState.LoginActive;
            }

            if (user.CanResendInvite)
            {
                return AdminPatientButtonTag.TagState.Invited;
            }

            return AdminPatientButtonTag.TagState.None;
        }
    }
}
