/*
 * Shows a child canvas once the MoveNet sensor's AttachToWebcamTime exceeds 3, unless the static
 * Suppressed flag is set, rechecking every frame.
 */
using General;
using General.Attributes;
using InputValvotix.MoveNet;
using UnityEngine;

namespace UI.iPadSensorUI
{
    public class CameraPermissionPrompt : ValvotixMonoBehaviour
    {
        [GetComponent(Mode = GetComponentMode.IncludeChildren)]
        private Canvas _canvas;

        private MoveNetSensor _sensor;
        public static bool Suppressed { get; set; }

        private const float TimeThreshold = 3f;

        protected override void Awake()
        {
            base.Awake();
            // Hidden at start, so nothing appears before the first Update.
            SetVisible(false);
        }

        private void Update()
        {
            // Initialize must run before the first Update, because _sensor is read here without a
            // null check.
            bool visible = !Suppressed && _sensor.AttachToWebcamTime > TimeThreshold;
            SetVisible(visible);
        }

        public void Initialize(MoveNetSensor sensor)
        {
            _sensor = sensor;
        }

        private void SetVisible(bool visible)
        {
            _canvas.gameObject.SetActive(visible);
        }
    }
}
