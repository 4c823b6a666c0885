/*
 * A base for entries in the user menu. Clicking an entry closes the parent UserMenu and then calls
 * the virtual OnPatientMenuOptionSelected, which subclasses override to act. Hover changes the
 * highlight colour and turns on overrideSorting on its Canvas.
 */
using General;
using UI.General.Buttons;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace UI.Admin
{
    public class PatientMenuOption : ValvotixMonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private ProceduralImage _highlightImage;
        /// <summary>
        /// Set per option in the Inspector and exposed read-only through HideFromSsoUser.
        /// </summary>
        [SerializeField] private bool _hideFromSsoUser;
        public bool HideFromSsoUser => _hideFromSsoUser;

        private UserMenu _userMenu;

        protected override void Start()
        {
            base.Start();
            GetComponent<Button>().onClick.AddListener(PatientMenuOptionSelected);
            _userMenu = GetComponentInParent<UserMenu>();
        }

        private void PatientMenuOptionSelected()
        {
            // Closes the menu first, then runs the subclass action.
            _userMenu.Close();
            OnPatientMenuOptionSelected();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _highlightImage.color = new Color32(236, 99, 31, 255);
            // Expects a Canvas on the highlight image; overrideSorting lets it sort on its own
            // while hovered, and RemoveHighlight turns this off again.
            _highlightImage.GetComponent<Canvas>().overrideSorting = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            RemoveHighlight();
        }

        protected virtual void OnPatientMenuOptionSelected()
        {
        }

        public void RemoveHighlight()
        {
            _highlightImage.color = new Color32(208, 208, 208, 255);
            _highlightImage.GetComponent<Canvas>().overrideSorting = false;
        }
    }
}
