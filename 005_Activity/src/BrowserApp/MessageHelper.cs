/*
 * Converts a Message value to the text line written to the pipe. A value without a case falls
 * through the switch to an ArgumentOutOfRangeException.
 */
using System;


namespace BrowserApp
{
    public static class MessageHelper
    {
        public static string ToPortalString(this Message message)
        {
            switch (message)
            {
                case Message.HidingUnity:
                    return "Hiding Unity";
                case Message.StartCameraFrameCapture:
                    return "StartCameraFrameCapture";
                case Message.StopCameraFrameCapture:
                    return "StopCameraFrameCapture";
                case Message.UnityIsActive:
                    return "UnityIsActive";
            }

            throw new ArgumentOutOfRangeException(nameof(message));
        }
    }
}
