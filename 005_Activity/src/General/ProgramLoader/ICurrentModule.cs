/*
 * Read-only access to the current configuration module.
 */
namespace General.ProgramLoader
{
    public interface ICurrentModule
    {
        General.Configuration.Module CurrentModule { get; }
    }
}
