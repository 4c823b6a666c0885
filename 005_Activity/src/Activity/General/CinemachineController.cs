/*
 * Switches between the scene's Cinemachine virtual cameras by name, keeping only the chosen one
 * active and recording each switch on a stack. Awake indexes every virtual camera by Name, so
 * names must be unique or Add throws. It then activates the default camera, which puts that camera
 * first on the stack. ResetCamera steps back through the stack, and an optional coroutine points
 * every indexed camera at a CinemachineTarget once one appears.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using General;

namespace Activity.General
{
    public class CinemachineController : ValvotixMonoBehaviour
    {
        [UnityEngine.SerializeField] private CinemachineVirtualCamera _defaultCamera;
        [UnityEngine.SerializeField] private bool _autoFindTarget;

        private readonly Dictionary<string, CinemachineVirtualCamera> _virtualCamerasDictionary = new Dictionary<string, CinemachineVirtualCamera>();
        private readonly Stack<string> _cameraControlStack = new Stack<string>();

        private static CinemachineController _instance;

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
            foreach (var virtCam in UnityEngine.Object.FindObjectsByType<CinemachineVirtualCamera>(UnityEngine.FindObjectsSortMode.None))
            {
                _virtualCamerasDictionary.Add(virtCam.Name, virtCam);
            }
            
            ChangeCamera(_defaultCamera.Name);

            if(_autoFindTarget)
                StartCoroutine(WaitForCameraTarget());
        }

        private IEnumerator WaitForCameraTarget()
        {
            var camTarget = UnityEngine.Object.FindAnyObjectByType<CinemachineTarget>();
            // Polls at each frame end until a CinemachineTarget exists, since it may be created
            // after this Awake.
            while (camTarget == null)
            {
                yield return new UnityEngine.WaitForEndOfFrame();
                camTarget = UnityEngine.Object.FindAnyObjectByType<CinemachineTarget>();
            }
            
            SetAllCameraTargets(camTarget);
        }

        private void SetAllCameraTargets(CinemachineTarget target)
        {
            foreach (var virtCam in _instance._virtualCamerasDictionary)
            {
                virtCam.Value.LookAt = target.LookTarget;
                virtCam.Value.Follow = target.Target;
            }
        }

        public static void ChangeCamera(string cameraName)
        {
            foreach (var virtCam in _instance._virtualCamerasDictionary)
            {
                // Every camera whose Name matches is activated and pushed, and all others are
                // deactivated, so an unknown name leaves no camera active.
                if (virtCam.Value.Name == cameraName)
                {
                    virtCam.Value.gameObject.SetActive(true);
                    _instance._cameraControlStack.Push(cameraName);
                }
                else
                    virtCam.Value.gameObject.SetActive(false);
            }
        }

        public static void ResetCamera(bool completely = false)
        {
            // Pops the current name, then pops the previous one, which ChangeCamera pushes back:
            // stack [A, B, C] becomes [A, B] with B active. With one entry or none it switches to
            // the default and pushes its name again.
            if (_instance._cameraControlStack.Count > 1)
            {
                _instance._cameraControlStack.Pop();
                ChangeCamera(_instance._cameraControlStack.Pop());
            }
            else
            {
                ChangeCamera(_instance._defaultCamera.Name);
            }
        }
    }
}
