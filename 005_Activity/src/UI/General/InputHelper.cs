using UnityEngine;

namespace UI.General
{
    /// <summary>
    /// Helper class for standardizing input handling across the application
    /// </summary>
    public static class InputHelper
    {
        /// <summary>
        /// Check if the Enter key is pressed, checking both the main Enter key and the numpad Enter key
        /// </summary>
        /// <returns>True if any Enter key is pressed this frame</returns>
        public static bool IsEnterPressed()
        {
            // The numpad Enter and the main Return key are separate key codes, so both are
            // checked.
            return Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return);
        }
    }
}
