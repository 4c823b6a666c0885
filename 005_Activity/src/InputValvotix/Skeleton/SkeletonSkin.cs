namespace InputValvotix.Skeleton
{
    /// <summary>
    /// Base class that contains the data structure needed to represent a Skeleton.
    /// </summary>
    public class SkeletonSkin
    {
        /// <summary>
        /// Public so a derived skin can reassign it, as the line skin does.
        /// </summary>
        public PoseSkeleton Skeleton;

        public SkeletonSkin(PoseSkeleton skeleton)
        {
            Skeleton = skeleton;
        }

        /// <summary>
        /// Empty by default so a skin with nothing to draw needs no override.
        /// </summary>
        public virtual void Render()
        {
        }
    }
}
