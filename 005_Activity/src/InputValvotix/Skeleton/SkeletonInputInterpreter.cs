/*
 * Base for classes that turn a pose skeleton into input states.
 */
namespace InputValvotix.Skeleton
{
    public abstract class SkeletonInputInterpreter
    {
        public abstract void Interpret(PoseSkeleton skeleton);
    }
}
