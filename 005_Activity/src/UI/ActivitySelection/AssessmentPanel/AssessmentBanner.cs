/*
 * Wraps a StartAssessmentButton in a banner that can be shown or hidden, and re-raises the
 * button's clicks as the banner's own OnGoToAssessment event for outside listeners.
 */
using System;
using General;
using UnityEngine;

namespace UI.ActivitySelection.AssessmentPanel
{
    public class AssessmentBanner : ValvotixMonoBehaviour
    {
        [SerializeField] private StartAssessmentButton startAssessmentButton;
        
        public event Action OnGoToAssessment = () => { };

        public void SetVisible(bool isVisible) => gameObject.SetActive(isVisible);

        protected override void Start()
        {
            // Forwards clicks to OnGoToAssessment, including handlers added to it
            // later.
            startAssessmentButton.OnClick += () => OnGoToAssessment();
        }
    }
}
