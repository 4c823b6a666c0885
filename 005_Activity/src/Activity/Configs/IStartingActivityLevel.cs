/*
 * Exposes one method that returns the level an activity starts at.
 */
using General.Configuration;

namespace Activity.Configs
{
    public interface IStartingActivityLevel
    {
        int GetActivityStartingLevel();
    }
}
