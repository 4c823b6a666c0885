/*
 * Account roles, with None as 0 for an unset user.
 */
namespace General.Configuration
{
    public enum UserType
    {
        None = 0,
        Clinician = 1,
        Patient = 2,
        Aide = 3
    }
}
