/*
 * Draws a skeleton as one two-point LineRenderer per limb, each instantiated from a prefab under a
 * given RectTransform. Render reads the joint positions from the skeleton and maps them into the
 * rect's local space.
 */
using UnityEngine;

namespace InputValvotix.Skeleton
{
    /// <summary>
    /// A Skeleton Skin that is represented by 3D LineRenderers.
    /// </summary>
    public class SkeletonLineSkin : SkeletonSkin
    {
        private readonly RectTransform Rect;

        public System.Collections.Generic.Dictionary<SkeletonLimb, LineRenderer> LimbLines =
            new System.Collections.Generic.Dictionary<SkeletonLimb, LineRenderer>();

        public SkeletonLineSkin(PoseSkeleton skeleton, LineRenderer linePrefab, RectTransform parent) : base(skeleton)
        {
            Skeleton = skeleton;
            Rect = parent;

            // Creates one line per SkeletonLimbName value, reset to the parent's local origin,
            // unit scale and no rotation, so its points land in the parent's local space.
            foreach (SkeletonLimbName name in System.Enum.GetValues(typeof(SkeletonLimbName)))
            {
                LineRenderer lineRenderer = GameObject.Instantiate(linePrefab);
                lineRenderer.transform.SetParent(parent);
                lineRenderer.transform.localScale = Vector3.one;
                lineRenderer.transform.localPosition = Vector3.zero;
                lineRenderer.transform.localRotation = Quaternion.identity;
                LimbLines.Add(new SkeletonLimb(name), lineRenderer);
            }
        }

        public override void Render()
        {
            foreach (System.Collections.Generic.KeyValuePair<SkeletonLimb, LineRenderer> limbAndLine in
                     LimbLines)
            {
                Vector3 p1 = ScaleOutputToRect(Skeleton.GetPosition(limbAndLine.Key.startJoint));
                Vector3 p2 = ScaleOutputToRect(Skeleton.GetPosition(limbAndLine.Key.endJoint));
                limbAndLine.Value.SetPosition(0, p1);
                limbAndLine.Value.SetPosition(1, p2);
            }
        }

        /// <summary>
        /// Treats positions as -1..1 around the parent's local origin: clamps x and y, then scales
        /// them by half the rect size. For example, x = 0.5 in an 800-wide rect gives 200, and x =
        /// 1.5 clamps to 400. z is left unchanged.
        /// </summary>
        private Vector3 ScaleOutputToRect(Vector3 output)
        {
            output.x = Mathf.Clamp(output.x, -1, 1);
            output.y = Mathf.Clamp(output.y, -1, 1);
            output.x *= Rect.rect.width / 2;
            output.y *= Rect.rect.height / 2;
            return output;
        }
    }
}
