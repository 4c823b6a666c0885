/*
 * Opens a remote-sync modal whose cancel button stays disabled for five seconds of real time,
 * after which the user can close it. Open registers the cancel listener and starts the delay
 * coroutine, and OnDisable removes both.
 */
using System.Collections;
using UI.General.Modal;
using GlobalBehaviours;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection
{
    public class RemoteSyncModal : MonoBehaviour
    {
        [SerializeField] private Modal _modal;
        [SerializeField] private Button _cancelButton;

        private Coroutine _enableButtonsCoroutine;

        public void Open()
        {
            _modal.Open();

            _cancelButton.onClick.AddListener(HandleCancelClick);
            _cancelButton.interactable = false;

            // WaitForSecondsRealtime ignores Time.timeScale, so the delay holds even when scaled
            // time is stopped.
            _enableButtonsCoroutine = StartCoroutine(EnableButtonsAfterDelay());
        }

        private void OnDisable()
        {
            _cancelButton.onClick.RemoveListener(HandleCancelClick);
            // Null until Open has run once.
            if (!(_enableButtonsCoroutine is null))
            {
                StopCoroutine(_enableButtonsCoroutine);
            }
        }

        public void Close() => _modal.Close();

        private void HandleCancelClick() => Close();

        private IEnumerator EnableButtonsAfterDelay()
        {
            yield return new WaitForSecondsRealtime(5f);
            _cancelButton.interactable = true;
        }
    }
}
