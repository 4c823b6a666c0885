/*
 * Whether save data belongs to the system or the user.
 */
namespace General.Save
{
    public enum SaveDataMode
    {
        System,
        User
    }
}
