/*
 * Builds a scrollable list of saved-user buttons and keeps the selected one in view.
 * RefreshUserList clears the content and instantiates one prefab per user. It hands the buttons to
 * the NavCycleController and sizes this RectTransform to show at most three rows. When the
 * controller reports a selection change, HandleSelectedObjectChange finds the content child whose
 * button is selected and shifts the content toward it. SelectFirstItem focuses the first row, and
 * SetNavCycle can re-push the stored button list later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General;
using TMPro;
using UI.General.Scalers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UI.Login
{
    public class SavedUsersScroller : MonoBehaviour
    {
        [SerializeField]
        private NavCycleController _navCycleController;

        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private GameObject _savedUserPrefab;

        private const int MaxNumDisplayedUsers = 3;

        /// <summary>
        /// Added to the height only when more rows exist than fit, so part of the next row shows.
        /// </summary>
        private const float ExtraUserPadding = 15f;

        /// <summary>
        /// The buttons of the current rows in display order; RefreshUserList fills it and
        /// SetNavCycle hands it to the controller.
        /// </summary>
        private readonly List<Selectable> _navCycleItems = new();

        private void Awake()
        {
            // Paired with the unsubscribe in OnDestroy, so the controller stops calling this
            // scroller once it is destroyed.
            _navCycleController.OnSelectedObjectChanged += HandleSelectedObjectChange;
        }

        private void OnDestroy()
        {
            _navCycleController.OnSelectedObjectChanged -= HandleSelectedObjectChange;
        }

        public void RefreshUserList(
            List<SavedUser> users,
            Action selectRememberedUserClick
        )
        {
            // Unity defers Destroy to the end of the frame, so children can be destroyed while the
            // transform is being iterated.
            foreach (Transform child in _scrollRect.content.transform)
            {
                if (child != null)
                {
                    Destroy(child.gameObject);
                }
            }
            // An empty list leaves the content cleared and returns before the nav items, the
            // navigation or the height are touched.
            if (!users.Any())
            {
                return;
            }

            _navCycleItems.Clear();
            foreach (SavedUser user in users)
            {
                GameObject newGo = Instantiate(_savedUserPrefab, _scrollRect.content.transform);

                TextMeshProUGUI textComponent = newGo.GetComponentInChildren<TextMeshProUGUI>();
                textComponent.text = user.Username;

                Button button = newGo.GetComponentInChildren<Button>();
                // Every row's click calls the same callback, and the clicked user is not passed to
                // it.
                button.onClick.AddListener(() =>
                {
                    selectRememberedUserClick();
                });
                _navCycleItems.Add(button);
            }

            SetNavCycle();
            AdjustScrollAreaSize(users.Count);
        }

        public void SetNavCycle()
        {
            _navCycleController.SetNavCycleItems(_navCycleItems);
        }

        /// <summary>
        /// Each content child is checked against the EventSystem's current selection; a child
        /// without a Button is skipped.
        /// </summary>
        private void HandleSelectedObjectChange()
        {
            foreach (Transform trans in _scrollRect.content.transform)
            {
                Button button = trans.GetComponentInChildren<Button>();
                if (button && button.gameObject == EventSystem.current.currentSelectedGameObject)
                {
                    // Force the scroller to render change
                    Canvas.ForceUpdateCanvases();

                    // Calc the segment offset
                    Vector2 contentTransformPosition = _scrollRect.transform.InverseTransformPoint(_scrollRect.content.transform.position);
                    Vector2 segmentTransformPosition = _scrollRect.transform.InverseTransformPoint(button.transform.position);
                    float segmentHeight = ((RectTransform)button.transform).rect.height;
                    // diff is the content's position minus the button's, both in the scroll rect's
                    // local space. Example: content at y 0 and a button at y -120 with height 40
                    // give diff.y 120, and after the half-height offset 100 becomes the content's
                    // anchoredPosition.y.
                    var diff = contentTransformPosition - segmentTransformPosition;

                    // Adjust if not all directions are scrollable
                    if (!_scrollRect.horizontal)
                    {
                        // On an axis that cannot scroll, the content keeps its current coordinate.
                        diff.x = contentTransformPosition.x;
                    }
                    if (!_scrollRect.vertical)
                    {
                        diff.y = contentTransformPosition.y;
                    }

                    // Apply offset
                    diff.y -= segmentHeight / 2;
                    _scrollRect.content.anchoredPosition = diff;
                }
            }
        }

        /// <summary>
        /// Example: rows 50 high, spacing 10 and 5 users show 3 rows, 3*50 + 2*10 = 170, then 15
        /// padding because 5 &gt; 3, so 185. Two users give 2*50 + 10 = 110 with no padding.
        /// </summary>
        private void AdjustScrollAreaSize(int numUsers)
        {
            var rt = (RectTransform)transform;
            int displayedUsers = Mathf.Min(MaxNumDisplayedUsers, numUsers);

            float newHeight = GetScrollRectHeightForNumUsers(displayedUsers);
            if (numUsers > MaxNumDisplayedUsers)
            {
                newHeight += ExtraUserPadding;
            }

            // Keeps the current width and replaces only the height.
            rt.sizeDelta = new Vector2(rt.rect.width, newHeight);
        }

        private float GetScrollRectHeightForNumUsers(int numUsers)
        {
            // Row height comes from the prefab. On mobile it is raised by the prefab's
            // MobileLayoutAdjuster.MinHeightChange.
            float userHeight = ((RectTransform)_savedUserPrefab.transform).rect.height;
            if (ApplicationValvotix.IsMobile)
            {
                // Adjust height for mobile
                var adjuster = _savedUserPrefab.GetComponent<MobileLayoutAdjuster>();
                userHeight += adjuster.MinHeightChange;
            }

            VerticalLayoutGroup layoutGroup = _scrollRect.content.GetComponent<VerticalLayoutGroup>();
            float offset = layoutGroup.spacing;

            // n rows plus n-1 gaps. RefreshUserList always passes at least 1, because it returns
            // early on an empty list.
            return userHeight * numUsers + offset * (numUsers - 1);
        }

        public void SelectFirstItem()
        {
            var content = _scrollRect.content.transform;
            // With no rows nothing is selected.
            var firstChild = content.childCount > 0 ? content.GetChild(0) : null;
            if (firstChild != null)
            {
                EventSystem.current.SetSelectedGameObject(firstChild.GetComponentInChildren<Button>().gameObject);
            }
        }
    }
}
