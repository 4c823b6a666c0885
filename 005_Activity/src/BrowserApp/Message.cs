/*
 * Browser app messages about hiding, activation and camera frame capture.
 */
namespace BrowserApp
{
    public enum Message
    {
        HidingUnity,
        StartCameraFrameCapture,
        StopCameraFrameCapture,
        UnityIsActive
    }
}
