/*
 * Holds inspector-set values for the skeleton overlay button: the position-helper owner it belongs
 * to and an outline hover colour, black by default, both exposed read-only.
 */
using General;
using UnityEngine;

namespace UI.SkeletonDisplay
{
    public class SkeletonOverlayButtonParams : ValvotixMonoBehaviour
    {
        [SerializeField]
        private SkeletonOverlayPosHelperOwner posHelperOwner;
        public SkeletonOverlayPosHelperOwner PosHelperOwner => posHelperOwner;

        [SerializeField]
        private Color _backgroundButtonOutlineHoverColor = Color.black;
        public Color BackgroundButtonOutlineHoverColor => _backgroundButtonOutlineHoverColor;
    }
}
