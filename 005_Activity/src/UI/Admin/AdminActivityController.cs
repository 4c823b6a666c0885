using System.Collections;
using General;
using General.Globals;
using General.Utilities;
using GlobalBehaviours;
using SceneControllers;
using UI.ActivitySelection;
using UI.ActivitySelection.UserPanel;
using UnityEngine;

namespace UI.Admin
{
    public class AdminActivityController : MonoBehaviourSceneController
    {
        [SerializeField] private UsernameButton _usernameButtonPrefab;
        [SerializeField] private ConfirmQuitScreen _quitScreen;
        
        protected override void Start()
        {
            base.Start();
            StartCoroutine(GetTimezones());
            Singleton<GlobalButtonSet>.Instance.InstantiateSceneButton(_usernameButtonPrefab);
        }
        
        protected override void OnExitButtonPressedEvent()
        {
            _quitScreen.Open();
        }

        // Get timezones at a later time due to a large object intialization
        // so the first few frames need some extra time.
        private IEnumerator GetTimezones()
        {
            yield return new WaitForEndOfFrame();
            TimeZoneListProvider.InitializeAndCacheTimeZoneList();
        }
    }
}
