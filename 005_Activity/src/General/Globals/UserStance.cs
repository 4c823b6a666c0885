/*
 * User stances numbered in steps of 100, with None as 0.
 */
namespace General.Globals
{
    public enum UserStance
    {
        None = 0,
        Sitting = 100,
        SitToStand = 200,
        Standing = 300,
        Supine = 400,
        SitOrStand = 500
    }
}
