/*
 * Holds a Microsoft sign-in's ID token and the user's first and last name.
 */
namespace Auth.MicrosoftAuth
{
    public struct MicrosoftSignInResult
    {
        public string IdToken;
        public string FirstName;
        public string LastName;
    }
}
