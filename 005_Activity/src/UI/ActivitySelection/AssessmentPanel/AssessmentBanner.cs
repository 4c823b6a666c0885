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
            // Subscribes whatever handlers OnGoToAssessment has at Start. Handlers added to it
            // later are not passed on.
            startAssessmentButton.OnClick += OnGoToAssessment;
        }
    }
}
