/*
 * Serializable username and password pair that UserManager builds from stored entries and saves
 * back into them.
 */
using System;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    [Serializable]
    public class SavedUser
    {
        public SavedUser()
        {
        }

        public string Username { get; set; }
        public string Password { get; set; }
    }
}
