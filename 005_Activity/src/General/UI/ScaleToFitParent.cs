using UnityEngine;
using UnityEngine.EventSystems;

namespace General.UI
{
    /// <summary>
    /// Shrinks this rect uniformly when its parent rect is smaller than the size it
    /// was designed at, and leaves it alone otherwise.
    ///
    /// Returns the layout-shuffling problem to where it belongs: at the width where the
    /// design is no longer correct, a developer sees the content being drawn small and
    /// can answer it by rearranging the layout there. A scaling group applied from the
    /// outside hands that signal away, because the content still fits and the arrangement
    /// never gets questioned.
    ///
    /// Does not grow past one by default. Width belongs to the arrangement - wider runs get
    /// more columns or more visible tabs - and inflating the design instead hands that
    /// decision back to proportion, which an authored sizing ceiling on the page exists to
    /// prevent.
    /// </summary>
    [AddComponentMenu("Layout/Scale To Fit Parent", 152)]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScaleToFitParent : UIBehaviour
    {
        [Tooltip("How far this may shrink. Reaching it means the content no longer fits and " +
                 "is being drawn too small to read rather than laid out differently - a signal " +
                 "to rearrange at that width, not a number to lower.")]
        [Range(0.1f, 1f)]
        [SerializeField]
        private float _minimumScale = 0.6f;

        [Tooltip("How far this may grow. One keeps the authored size as the ceiling, so a " +
                 "wide screen shows the design rather than an enlargement of it.")]
        [Range(1f, 4f)]
        [SerializeField]
        private float _maximumScale = 1f;

        private RectTransform _rectTransform;

        private RectTransform Rect => _rectTransform
            ? _rectTransform
            : (_rectTransform = (RectTransform)transform);

        //The rule on its own: how far to scale a design of this size into a space this size.
        //Static so the runtime behaviour and an editor check read the same rule.
        public static float ScaleFor(Vector2 available, Vector2 design, float minimumScale, float maximumScale)
        {
            // A zero-sized design has no ratio to take, so the maximum is returned.
            if (design.x <= 0 || design.y <= 0)
            {
                return maximumScale;
            }

            // Available 800×600 with design 1000×500 gives min(0.8, 1.2) = 0.8. 500×600 gives 0.5,
            // which clamps to 0.6. 1200×800 gives 1.2, which clamps to 1.
            return Mathf.Clamp(Mathf.Min(available.x / design.x, available.y / design.y),
                minimumScale, maximumScale);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Apply();
        }

        //No layout message reaches this rect when its own working width changes, because its
        //parent is what constrains it, so the scale has to track Update rather than waiting on
        //a rebuild. The comparison below makes a settled frame a no-op.
        private void Update()
        {
            Apply();
        }

        /// <summary>
        /// A new parent means a new available size.
        /// </summary>
        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            Apply();
        }

        private void Apply()
        {
            if (!IsActive())
            {
                return;
            }

            RectTransform parent = Rect.parent as RectTransform;
            // With no RectTransform parent there is nothing to fit into, so the scale is left as
            // it is.
            if (parent == null)
            {
                return;
            }

            Vector2 available = parent.rect.size;
            // rect.size ignores localScale, so the scale written here never feeds back into the
            // design size it is measured from.
            Vector2 design = Rect.rect.size;
            // Zero sizes show up while layout is still settling, so the previous scale is kept
            // until both rects have real sizes.
            if (available.x <= 0 || available.y <= 0 || design.x <= 0 || design.y <= 0)
            {
                return;
            }

            // x stands for the whole scale because Apply always writes x and y equal.
            float scale = ScaleFor(available, design, _minimumScale, _maximumScale);

            //Only on a real change, so a settled frame writes nothing and does not keep the
            //layout rebuilding itself.
            if (Mathf.Approximately(Rect.localScale.x, scale))
            {
                return;
            }

            // Only x and y are scaled; z is kept.
            Rect.localScale = new Vector3(scale, scale, Rect.localScale.z);
        }
    }
}
