/*
 * Carries the portal login response and the user details entered or returned during login between
 * the login steps and prompts.
 */
using OBTENEX.Portal.Contract.WCFModels;

namespace UI.Login
{
    public class LoginInfo
    {
        public WCFLoginResponse LoginResponse { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool ShouldRemember { get; set; }
        public bool IsSignUp { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
