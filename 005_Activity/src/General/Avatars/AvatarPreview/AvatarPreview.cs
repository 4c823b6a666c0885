/*
 * Shows one avatar preview at a time and picks the active PlayerAvatarManager by the selected
 * ModuleType. Menu edits arrive through AvatarSelectMenu.OnChange and are saved through
 * AvatarSaveData. Then every manager is refreshed, so the matching one respawns from the saved
 * settings and the rest are deactivated. SetActivity only swaps the module. Pressing P hides the
 * canvas and saves a screenshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using General.Configuration;
using UnityEngine;

namespace General.Avatars.AvatarPreview
{
    public class AvatarPreview : MonoBehaviour
    {
        [Serializable]
        public class ModuleManager
        {
            public ModuleType moduleType;
            public PlayerAvatarManager manager;
        }

        [SerializeField] private AvatarSelectMenu _avatarSelectMenu;
        [SerializeField] private List<ModuleManager> _avatarManagers;
        [SerializeField] private Canvas _canvas;
        [SerializeField] private Options.AvatarOptions _avatarOptions;

        /// <summary>
        /// Stays RockClimb until SetActivity is called.
        /// </summary>
        private ModuleType _moduleType = ModuleType.RockClimb;
        /// <summary>
        /// Counts screenshots so each file name differs within a session, for example
        /// Avatar_Female_1.png, then Avatar_Female_2.png.
        /// </summary>
        private int _index;

        private void Awake()
        {
            _avatarSelectMenu.OnChange += OnChange;
        }

        private void OnDestroy()
        {
            if (_avatarSelectMenu != null)
            {
                _avatarSelectMenu.OnChange -= OnChange;
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                StartCoroutine(TakeScreenshot());
            }
        }

        private IEnumerator TakeScreenshot()
        {
            var settings = AvatarSaveData.GetAvatarSettings(_avatarOptions);
            _canvas.gameObject.SetActive(false);
            // The waits use realtime so they still run when timeScale is zero. The canvas stays
            // hidden while the frame is captured.
            yield return new WaitForSecondsRealtime(0.1f);
            _index++;
            ScreenCapture.CaptureScreenshot(
                Directory.GetCurrentDirectory() + $"\\Avatar_{settings.BodyType}_{_index}.png");
            yield return new WaitForSecondsRealtime(0.1f);
            _canvas.gameObject.SetActive(true);
        }
        public void SetActivity(ModuleType moduleType)
        {
            _moduleType = moduleType;
            ForceInitialize();
        }

        private void OnChange(AvatarSettings settings)
        {
            // Saving must come first because the managers' ForceInitialize reads the settings back
            // from AvatarSaveData.
            AvatarSaveData.SaveAvatarSettings(settings);
            ForceInitialize();
        }

        private void ForceInitialize()
        {
            foreach (var moduleManager in _avatarManagers)
            {
                var avatarPreview = moduleManager.manager;

                if (moduleManager.moduleType == _moduleType)
                {
                    avatarPreview.gameObject.SetActive(true);
                    avatarPreview.ForceInitialize();
                    avatarPreview.AvatarAnimator.Play("Idle");

                    if (_moduleType == ModuleType.Cycling)
                    {
                        avatarPreview.AvatarAnimator.SetLayerWeight(1, 0);
                    }
                }
                else avatarPreview.gameObject.SetActive(false);
            }
        }
    }
}
