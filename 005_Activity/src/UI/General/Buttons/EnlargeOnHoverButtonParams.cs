/*
 * Holds the inspector settings read by EnlargeOnHoverButton: the hover scale multiplier, and
 * whether a click snaps the button back to its base size.
 */
using UnityEngine;

namespace UI.General.Buttons
{
    public class EnlargeOnHoverButtonParams : MonoBehaviour
    {
        [SerializeField] private float _highlightScale = 1.1f;
        
        [SerializeField] private bool _resetSizeOnClick = true;
        
        public float HighlightScale => _highlightScale;
        public bool ResetSizeOnClick => _resetSizeOnClick;
    }
}
