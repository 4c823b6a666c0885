using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace General.UI
{
    /// <summary>
    /// Gives a grid child a preferred width that steps down on narrow screens.
    ///
    /// A GridLayoutGroup child with width and height both set to -1 falls back to its
    /// parent's full rect, which stretches the cell to consume all remaining space. This
    /// reports a finite preferred width instead, so the grid opens extra columns rather than
    /// letting any single cell grow to absorb the leftover width.
    ///
    /// The width is width-first: it reads the nearest Canvas's aspect rather than the game
    /// window's, so an editor that reserves a strip on one side does not change the answer.
    /// </summary>
    [AddComponentMenu("Layout/Aspect Ratio Width Element", 152)]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioWidthElement : UIBehaviour, ILayoutElement
    {
        /// <summary>
        /// 4:3 is about 1.333 and 16:9 about 1.778. Widths are interpolated between these two
        /// points only.
        /// </summary>
        private const float SquareAspect = 4f / 3f;
        private const float WideAspect = 16f / 9f;

        [Tooltip("Preferred width at 4:3 and squarer.")]
        [SerializeField]
        private float _squareWidth = 425;

        [Tooltip("Preferred width at 16:9 and wider.")]
        [SerializeField]
        private float _wideWidth = 500;

        private RectTransform _rectTransform;
        private RectTransform _canvasRect;

        private RectTransform Rect => _rectTransform
            ? _rectTransform
            : (_rectTransform = (RectTransform)transform);

        /// <summary>
        /// Both passes are empty because this element only reports a size and never writes its
        /// rect.
        /// </summary>
        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }

        /// <summary>
        /// InverseLerp clamps, so 4:3 and squarer give 425 and 16:9 and wider give 500. An aspect
        /// of 1.5 gives a fraction of 0.375, so 425 + 0.375 × 75 = 453.1.
        /// </summary>
        public float preferredWidth => Mathf.Lerp(_squareWidth, _wideWidth,
            Mathf.InverseLerp(SquareAspect, WideAspect, Aspect));

        /// <summary>
        /// -1 leaves these values to other elements.
        /// </summary>
        public float minWidth => -1;
        public float flexibleWidth => -1;

        public float minHeight => -1;
        public float preferredHeight => -1;
        public float flexibleHeight => -1;

        /// <summary>
        /// Priority 1 outranks the 0 that Image and Text report.
        /// </summary>
        public int layoutPriority => 1;

        //The shape the grid is laying out into, taken from the nearest Canvas rather than
        //the game window. Sizing a cell off the window would make an editor's reserved
        //strip change how the catalogue is laid out, which is the exact shift this element
        //exists to remove.
        private float Aspect
        {
            get
            {
                RectTransform canvas = CanvasRect;
                // With no Canvas, or a canvas of zero height, the wide width is used.
                if (canvas == null)
                {
                    return WideAspect;
                }

                float height = canvas.rect.height;
                return height > 0 ? canvas.rect.width / height : WideAspect;
            }
        }

        private RectTransform CanvasRect
        {
            get
            {
                // Cached until the parent or canvas hierarchy changes; both handlers below clear
                // it.
                if (_canvasRect != null)
                {
                    return _canvasRect;
                }

                Canvas canvas = GetComponentInParent<Canvas>();
                // rootCanvas is used so a nested canvas still answers with the outermost shape.
                return _canvasRect = canvas == null
                    ? null
                    : (RectTransform)canvas.rootCanvas.transform;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        /// <summary>
        /// Calls the rebuilder directly because IsActive already reports false here, so SetDirty
        /// would skip it.
        /// </summary>
        protected override void OnDisable()
        {
            //Mark dirty after deactivation so the next rebuild re-sizes the rect against the
            //parent rather than keeping whatever this left behind.
            LayoutRebuilder.MarkLayoutForRebuild(Rect);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetDirty();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            // Drops the cached canvas so a reparented element finds its new root.
            _canvasRect = null;
            SetDirty();
        }

        protected override void OnCanvasHierarchyChanged()
        {
            base.OnCanvasHierarchyChanged();
            _canvasRect = null;
            SetDirty();
        }

        private void SetDirty()
        {
            if (!IsActive())
            {
                return;
            }

            LayoutRebuilder.MarkLayoutForRebuild(Rect);
        }
    }
}
