/*
 * Abstract obstacle base whose only member reports whether the obstacle was hit.
 */
namespace Activity.Temple
{
    public abstract class BaseTempleObstacle : global::General.ValvotixMonoBehaviour
    {
        public abstract bool WasHit { get; }
    }
}
