/*
 * Component lookup scope: default, including children, or including parents.
 */
namespace General.Attributes
{
    public enum GetComponentMode
    {
        Default,
        IncludeChildren,
        IncludeParents
    }
}
