/*
 * Moves keyboard focus among a supplied list of selectables. Tab goes forward, Shift+Tab goes
 * back, and both wrap at the ends. On laptops, when nothing is selected, the first usable item
 * receives focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General;
using UI.Form;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Login
{
    public class NavCycleController : MonoBehaviour
    {
        private List<Selectable> _items = new();
        /// <summary>
        /// Tracks Shift from key down and up events across frames, so Tab can tell direction.
        /// </summary>
        private bool _isShiftDown;
        
        public event Action OnSelectedObjectChanged;

        public void SetNavCycleItems(List<Selectable> items)
        {
            _items = items;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
            {
                _isShiftDown = true;
            }
            else if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
            {
                _isShiftDown = false;
            }
            
            // With something selected and Tab not pressed there is nothing to do. When nothing is
            // selected, the code below runs every frame.
            if (!Input.GetKeyDown(KeyCode.Tab) 
                && EventSystem.current.currentSelectedGameObject != null)
            {
                return;
            }

            // Drops destroyed and inactive items, so hidden fields are skipped and the indexes
            // below count only usable items.
            var currentItems = _items.ToList().Where(i => i && i.gameObject.activeInHierarchy).ToList();

            // if nothing already selected
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                if (ApplicationValvotix.IsLaptop)
                {
                    var firstItem = currentItems.FirstOrDefault();
                    if (firstItem)
                    {
                        // Re-selects the first item whenever focus is lost on a laptop; this path
                        // does not raise OnSelectedObjectChanged.
                        EventSystem.current.SetSelectedGameObject(firstItem.gameObject, new BaseEventData(EventSystem.current));
                    }
                }
            }
            // something already selected
            else
            {
                if (currentItems.Count == 0) return;
                int currentIndex = currentItems
                    .IndexOf(EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>());
                int nextIndex = 0;
                // A selection not in the list gives index -1 and jumps to the first item.
                if (currentIndex >= 0)
                {
                    nextIndex = _isShiftDown? currentIndex - 1 : currentIndex + 1;
                }
                
                // Wraps around the ends. With 4 items, forward from index 3 gives 4 and becomes 0;
                // Shift from index 0 gives -1 and becomes 3.
                if (nextIndex >= currentItems.Count)
                {
                    nextIndex = 0;
                }
                else if (nextIndex < 0)
                {
                    nextIndex = currentItems.Count-1;
                }
                
                var nextItem = currentItems[nextIndex];
                if (nextItem)
                {
                    EventSystem.current.SetSelectedGameObject(nextItem.gameObject, 
                        new BaseEventData(EventSystem.current));
                    OnSelectedObjectChanged?.Invoke();
                }
            }
        }
    }
}
