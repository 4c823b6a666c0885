/*
 * Builds and manages the scrolling list of user rows. PopulateList sorts users by last name, first
 * name and then ID, and creates one button per user under _content. After a 1.5-second real-time
 * wait it raises OnPopulatePatientListComplete. ClearPatientList, AddUser, ScrollTo and
 * SortAllButtons all work from the shared user-to-button dictionary, and a row click is passed on
 * as UserSelectedEvent with that row's user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using General.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Admin
{
    public class AdminPatientList : MonoBehaviour
    {
        [SerializeField] private RectTransform _content;
        [SerializeField] private AdminPatientButton _patientButtonPrefab;
        private ScrollRect _scroll;

        public Action<User> UserSelectedEvent = x => { };
        /// <summary>
        /// Keyed by User, so Dictionary.Add throws if the same key is added twice.
        /// </summary>
        private readonly Dictionary<User, AdminPatientButton> _patientButtons = 
            new Dictionary<User, AdminPatientButton>();

        public event Action OnPopulatePatientListComplete = () => { };

        private void Awake()
        {
            _scroll = GetComponentInChildren<ScrollRect>();
        }

        public void ClearPatientList()
        {
            lock (_patientButtons)
            {
                foreach (User user in _patientButtons.Keys)
                {
                    // The row objects are destroyed first and the dictionary is cleared only after
                    // the loop, because clearing while iterating Keys would throw.
                    Destroy(_patientButtons[user].gameObject);
                }

                _patientButtons.Clear();
            }
        }

        public IEnumerator PopulateList(User[] users)
        {
            lock (_patientButtons)
            {
                // Sorting before creation makes the visual order match, since each new row is
                // appended as the last child of _content.
                users = SortUsers(users);

                foreach (User u in users)
                {
                    AddUser(u);
                }
            }

            // Uses real time, so the wait still runs when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(1.5f);
            OnPopulatePatientListComplete();
        }

        private User[] SortUsers(User[] users)
        {
            List<User> sortedList = new List<User>(users);
            return UserSort(sortedList).ToArray();
        }

        /// <summary>
        /// Ranks every key again and moves each row to the sibling index of its rank, which places
        /// a single added user correctly.
        /// </summary>
        private void SortAllButtons()
        {
            List<User> sortedUsers = UserSort(_patientButtons.Keys.ToList());

            for (int i = 0; i < sortedUsers.Count; i++)
            {
                _patientButtons[sortedUsers[i]].transform.SetSiblingIndex(i);
            }
        }

        private List<User> UserSort(List<User> users)
        {
            // Example: two users with the same last and first name are ordered by ascending ID.
            return users.OrderBy(a => a.LastName)
                        .ThenBy(a => a.FirstName)
                        .ThenBy(a => a.ID).ToList();
        }

        public void AddUser(User user, bool ReSortButtons = false)
        {
            _patientButtons.Add(user, CreateButton(user));

            if(ReSortButtons)
                SortAllButtons();
        }

        public void ScrollTo(User user)
        {
            RectTransform newTarget = _patientButtons[user].transform as RectTransform;
            // Aims one row height above the target, then pulses the row's highlight after 0.5 s.
            SnapTo(newTarget, Vector3.up * newTarget.rect.height);
            _patientButtons[user].GetAttention(0.5f);
        }

        public void SnapTo(RectTransform target, Vector3 offset)
        {
            // Forces a layout pass first, so the positions read below are current.
            Canvas.ForceUpdateCanvases();

            // Both points are converted into the scroll view's local space. Their difference
            // becomes the content's new anchored position, which is tweened over 0.4 s.
            Vector2 newPosition = _scroll.transform.InverseTransformPoint(_content.position) -
                                  _scroll.transform.InverseTransformPoint(target.position + offset);

            _content.DOAnchorPos(newPosition, 0.4f)
                    .SetEase(Ease.OutQuad);
        }

        private AdminPatientButton CreateButton(User data)
        {
            AdminPatientButton button = Instantiate(_patientButtonPrefab);
            // The data is set before parenting and Init. localScale is reset because SetParent
            // keeps the world scale by default.
            button.SetPatientData(data);
            button.PatientButtonClicked += PatientSelected;
            button.transform.SetParent(_content);
            button.transform.localScale = Vector3.one;
            button.Init();

            return button;
        }

        private void PatientSelected(AdminPatientButton patientButton)
        {
            UserSelectedEvent(patientButton.User);
        }
    }
}
