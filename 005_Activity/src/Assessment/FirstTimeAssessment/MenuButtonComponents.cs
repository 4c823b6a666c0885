/*
 * Inspector settings that MenuButton reads at setup. They hold an optional drop-shadow Image
 * (MenuButton checks it for null), the scale multiplier used while highlighted (1.1 by default),
 * and whether a click snaps the button back to base size.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assessment.FirstTimeAssessment
{
    public class MenuButtonComponents : MonoBehaviour
    {
        [SerializeField] private Image _dropShadow;

        [CanBeNull]
        public Image DropShadow => _dropShadow;
        public float HighlightScale => _highlightScale;
        public bool ResetSizeOnClick => _resetSizeOnClick;

        [SerializeField] private float _highlightScale = 1.1f;
        [SerializeField] private bool _resetSizeOnClick = true;
    }
}
