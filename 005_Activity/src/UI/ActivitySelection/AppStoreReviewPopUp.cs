/*
 * Exposes the popup's Later and Review buttons so other components can reach them, and holds no
 * behaviour of its own.
 */
using UI.General;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.Events;

namespace UI.ActivitySelection
{
    public class AppStoreReviewPopUp : MonoBehaviour
    {
        [SerializeField] private TelmeViaButton _laterButton;
        public TelmeViaButton LaterButton => _laterButton;

        [SerializeField] private TelmeViaButton _reviewButton;
        public TelmeViaButton ReviewButton => _reviewButton;
    }
}
