/*
 * Chooses which branding the app shows; Default is 0.
 */
namespace Branding
{
    public enum Brand
    {
        Default,
        BraleRix
    }
}
