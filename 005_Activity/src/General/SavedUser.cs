using System;

namespace General
{
    /// <summary>
    ///     Basic serializable container for a username and password combination used for streamlined login
    /// </summary>
    [Serializable]
    public class SavedUser
    {
        /// <summary>
        /// Username and password of one remembered login, stored encrypted by UserManager.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
