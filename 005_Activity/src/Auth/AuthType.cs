/*
 * Names the four single sign-on providers an account can use.
 */
namespace Auth
{
    public enum AuthType
    {
        Apple,
        Google,
        Microsoft,
        BraleRix
    }
}
