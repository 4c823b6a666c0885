using System.Linq;
using General;
using General.Debugging;
using General.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace GlobalBehaviours.Debugging
{
    public class DebugErrorAlerter : ValvotixMonoBehaviour
    {
        private DebugHelper DebugHelper { get; set; }

        [SerializeField] private Sprite _errorSprite;

        [SerializeField] private Image _image;

        private readonly string[] _messagesToIgnore =
        {
            "Unable to perform online search",
            "FSR" // Keep us focused on VALVOTIX issues
        };

        private Sprite _spriteChangeRequestedByNonUnityMainThread;

        protected override void Awake()
        {
            base.Awake();

#if UNITY_IOS_XCODE_TEST || UNITY_OFFLINE_MODE
            return;
#endif
            Application.logMessageReceivedThreaded += HandleLogEventThreaded;

            ClearSprite();
        }

        private void Update()
        {
            if (_spriteChangeRequestedByNonUnityMainThread != null)
            {
                SetSpriteAndAlpha(_spriteChangeRequestedByNonUnityMainThread);
            }
        }

        private void OnDestroy()
        {
            Application.logMessageReceivedThreaded -= HandleLogEventThreaded;

            if (DebugHelper != null)
            {
                DebugHelper.OnEnableInfoModeChanged -= OnEnableInfoModeChanged;

                if (DebugHelper.ConsoleManager != null)
                {
                    DebugHelper.ConsoleManager.OnVisibilityChanged -= ClearSprite;
                }
            }
        }

        public void Initialize(DebugHelper debugHelper)
        {
            DebugHelper = debugHelper;

            debugHelper.OnEnableInfoModeChanged += OnEnableInfoModeChanged;
            debugHelper.ConsoleManager.OnVisibilityChanged += ClearSprite;

            OnEnableInfoModeChanged(debugHelper.EnableInfoMode);
        }

        public void HandleLogEventThreaded(string logString, string stackTrace, LogType type)
        {
            switch (type)
            {
                case LogType.Warning:
                case LogType.Error:
                case LogType.Exception:
                case LogType.Log:
                    if (!_messagesToIgnore.Any(logString.Contains))
                    {
                        if (!RemoteLoggerManager.IsKnownNonError(logString))
                        {
                            SetSpriteAndAlpha_ThreadSafe(_errorSprite);
                        }
                    }

                    break;
                default:
                    return;
            }
        }

        private void ClearSprite()
        {
            SetSpriteAndAlpha(null);
        }

        private void SetSpriteAndAlpha_ThreadSafe(Sprite sprite)
        {
            _spriteChangeRequestedByNonUnityMainThread = sprite;
        }

        private void SetSpriteAndAlpha([CanBeNull] Sprite sprite)
        {
            _image.sprite = sprite;
            float alpha = sprite != null ? 1f : 0f;
            _image.SetAlpha(alpha);
            _spriteChangeRequestedByNonUnityMainThread = null;
        }

        private void OnEnableInfoModeChanged(bool enableInfoMode)
        {
            _image.gameObject.SetActive(DebugHelper.EnableInfoMode);
        }
    }
}
