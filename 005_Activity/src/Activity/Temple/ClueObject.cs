/*
 * Shows a clue's sprite along the track and, when its obstacle trigger fires, may display a
 * reminder with audio. The handler is subscribed to the trigger only while the component is
 * enabled. Persisted temple save data decides the path: while the freeze flag is set, game time
 * eases to a stop, the reminder shows for four real seconds and time eases back; otherwise the
 * reminder shows at most once per calendar day. Showing it records the timestamp and clears the
 * freeze flag, so the slowed version plays only until the first display.
 */
using System;
using System.Collections;
using General;
using General.Attributes;
using General.Globals;
using static General.Save.UserSaveData;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.Temple
{
    public class ClueObject : ValvotixMonoBehaviour
    {
        [FindInScene] private TempleSceneController _sceneController;
        [SerializeField] private Image _image;
        [SerializeField] private ObstacleTrigger _trigger;
        [SerializeField] private bool _flipped;
        [SerializeField] private bool _easyDifficultyOnly;
        [SerializeField] private GameObject _instructions;

        public bool Flipped => _flipped;
        public bool EasyDifficultyOnly => _easyDifficultyOnly;
        public Image Image => _image;
        
        private global::General.Save.UserSaveData.TempleSaveData SaveData => _sceneController.SaveData;
        
        private const string InstructionsKey = "Audio/Temple/ClueReminderAudio";

        protected override void Awake()
        {
            base.Awake();

            // The reminder starts hidden and only ShowInstructions switches it on; nothing here
            // hides it again.
            if (_instructions)
            {
                _instructions.SetActive(false);
            }
        }

        private void OnEnable()
        {
            if (_trigger)
            {
                _trigger.OnTriggered += HandleTriggered;
            }
        }
        
        private void OnDisable()
        {
            if (_trigger)
            {
                _trigger.OnTriggered -= HandleTriggered;
            }
        }

        public void SetClue(Clue clue)
        {
            if (_image)
            {
                _image.sprite = clue.Sprite;
            }
            else
            {
                Debug.LogError("ClueObject does not have image set", gameObject);
            }
        }

        private void HandleTriggered()
        {
            if (!_instructions)
            {
                return;
            }

            if (SaveData.ShouldClueInstructionsFreezeTime)
            {
                StartCoroutine(ShowInstructionsWithTimeFreeze());
            }
            else if (DateTime.Now.Date - SaveData.LastClueInstructionTimestamp.Date >= TimeSpan.FromDays(1))
            {
                ShowInstructions();
            }
        }

        private IEnumerator ShowInstructionsWithTimeFreeze()
        {
            const float freezeTime = 1.0f;
            // Time freeze before
            float t = 0;
            // Unscaled delta time keeps this loop advancing independently of the scale it is
            // changing; over 1 second the scale goes from 1 to 0, for example 0.5 at t = 0.5.
            while (t < freezeTime)
            {
                t += Time.unscaledDeltaTime;
                Singleton<GameTimeHelper>.Instance.GameTimeScale = Mathf.Lerp(1, 0, t / freezeTime);
                yield return null;
            }
            
            // Instructions and audio
            ShowInstructions();
            const float instructionsTime = 4.0f;
            // A realtime wait, so the four seconds pass even while the game time scale is zero.
            yield return new WaitForSecondsRealtime(instructionsTime);
            
            // Return to normal time
            const float time = 2.0f;
            t = 0;
            while (t < time)
            {
                t += Time.unscaledDeltaTime;
                Singleton<GameTimeHelper>.Instance.GameTimeScale = Mathf.Lerp(0, 1, t / time);
                yield return null;
            }
            Singleton<GameTimeHelper>.Instance.GameTimeScale = 1.0f;
        }

        private void ShowInstructions()
        {
            _instructions.SetActive(true);
            _sceneController.AudioPrompts.EnqueueAudio(InstructionsKey);
            SaveData.LastClueInstructionTimestamp = DateTime.Now;
            SaveData.ShouldClueInstructionsFreezeTime = false;
        }
    }
}
