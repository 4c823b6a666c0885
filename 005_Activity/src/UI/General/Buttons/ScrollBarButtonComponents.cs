/*
 * Holds the inspector settings for ScrollBarButton: the target scrollbar, the scroll direction,
 * and the scroll speed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.General.Buttons
{
    public class ScrollBarButtonComponents : MonoBehaviour
    {
        [SerializeField] private Scrollbar _scrollBar;
        
        [SerializeField] private ScrollDirection _scrollDirection = ScrollDirection.Down;
        /// <summary>
        /// Speed in scrollbar value units per second of unscaled time.
        /// </summary>
        [SerializeField] private float _scrollAmount = 2;
        
        public Scrollbar Scrollbar => _scrollBar;
        public ScrollDirection Direction => _scrollDirection;
        public float ScrollAmount => _scrollAmount;
    }
}
