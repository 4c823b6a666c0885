/*
 * Shows a caps-lock indicator on Windows. Start reads the key state once through a native call.
 * After that, each frame flips the stored flag when the Caps Lock key goes down, keeping the
 * indicator and the flag in step.
 */
using System;
using General;
using GlobalBehaviours.WindowManager;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Login
{
    public class CheckCapsLock : MonoBehaviour
    {
        private bool _isCapsLockOn;

        [SerializeField] private GameObject _capsIndicator;
        void Start()
        {
            if (ApplicationValvotix.IsWindows)
            {
                // On other platforms this is skipped and the indicator starts hidden.
                _isCapsLockOn = ((ushort)WindowsDllImport.GetKeyState(0x14) & 0xffff) != 0;
            }

            SetCapsIsOn(_isCapsLockOn);
        }

        void Update()
        {
            CheckForCapsLock();
        }

        void CheckForCapsLock()
        {
            if (ApplicationValvotix.IsWindows && Input.GetKeyDown(KeyCode.CapsLock))
            {
                SetCapsIsOn(!_isCapsLockOn);
            }
        }

        void OnGUI()
        {
        }

        void SetCapsIsOn(bool visible)
        {
            _capsIndicator.SetActive(visible);
            _isCapsLockOn = visible;
        }
    }

}
