/*
 * Shows a fatal error panel when a built player logs an exception whose text starts with
 * DllNotFoundException. The log callback may fire on any thread, so the panel is activated through
 * the main-thread task queue. The panel's button quits through SceneFlowManager in a player and
 * only hides the panel in the editor. The log subscription and the button listener are added in
 * OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using General.Globals;
using SceneControllers;

namespace General.Debugging
{
    public class ExceptionManager : MonoBehaviour
    {
        [SerializeField] private GameObject _fatalErrorPanel;
        [SerializeField] private Button _closeFatalErrorPanelButton;
        
        private void Awake()
        {
            // Starts hidden, so only a matching exception reveals it.
            _fatalErrorPanel.gameObject.SetActive(false);
        }
        
        private void OnEnable()
        {
            Application.logMessageReceivedThreaded += HandleLog;
            _closeFatalErrorPanelButton.onClick.AddListener(OnClickOK);
        }

        private void OnDisable()
        {
            Application.logMessageReceivedThreaded -= HandleLog;
            _closeFatalErrorPanelButton.onClick.RemoveListener(OnClickOK);
        }

        private void HandleLog(string logString, string stackTrace, LogType type)
        {
            // Uses an ordinal prefix match on the log text; the stack trace is not inspected.
            if (!Application.isEditor    
                && type == LogType.Exception 
                && logString.StartsWith("DllNotFoundException", System.StringComparison.Ordinal))
            {
                HandleDllNotFoundException();
            }
        }

        private void HandleDllNotFoundException()
        {
            // Need to do this from the Unity thread
            Singleton<MainThreadTaskQueue>.Instance.Queue.Enqueue(() =>
            {
                _fatalErrorPanel.gameObject.SetActive(true);
            });
        }
        
        private void OnClickOK()
        {
            if (!Application.isEditor)
            {
                Singleton<SceneFlowManager>.Instance.QuitApplication();
            }
            else
            {
                Debug.LogWarning("Quit application suppressed in-editor");
                _fatalErrorPanel.gameObject.SetActive(false);
            }
        }
    }
}
