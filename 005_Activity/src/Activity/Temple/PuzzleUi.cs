/*
 * Runs the on-screen puzzle panel. Showing the panel fades the score and time display out and
 * moves the options button to the bottom, and hiding it reverses both. ActivatePuzzle shows the
 * localized instructions, queues their audio and starts the panel animation. The animation centres
 * the panel, fades the text in, slides the panel to the top, then queues the how-to-solve audio
 * either at once or later. HandleAnswer sets a flag that the animation reads to skip the delayed
 * how-to audio.
 */
using System;
using System.Collections;
using DG.Tweening;
using General.Extensions;
using static General.Save.UserSaveData;
using TMPro;
using UI.InGameUI;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Activity.Temple
{
    public class PuzzleUi : MonoBehaviour
    {
        [SerializeField] private TempleActivityController _activityController;
        [SerializeField] private TempleSceneController _sceneController;
        [SerializeField] private RectTransform _panel;
        [SerializeField] private CanvasGroup _instructionsGroup;
        [SerializeField] private TMP_Text _instructions;

        /// <summary>
        /// Reset by each ActivatePuzzle and set by HandleAnswer. Only the delayed how-to branch of
        /// Animate reads it.
        /// </summary>
        private bool _answerMade;
        
        /// <summary>
        /// The global:: qualifier names the type nested in UserSaveData, not the TempleSaveData
        /// class declared in this namespace.
        /// </summary>
        private global::General.Save.UserSaveData.TempleSaveData SaveData => _sceneController.SaveData;

        private const string HowToAudioKey = "Audio/Temple/PuzzleInstructions/HowToAudio";

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);

            // The score display is optional. When none is in the scene, only the options button
            // changes.
            var scoreAndTime = FindAnyObjectByType<UI.InGameUI.ScoreAndTimeDisplay>();
            if (scoreAndTime)
            {
                if (active)
                {
                    scoreAndTime.FadeOut();
                }
                else
                {
                    scoreAndTime.FadeIn();
                }
            }

            if (active)
            {
                _activityController.OptionsMenu.SetButtonAnchorBottom();
            }
            else
            {
                _activityController.OptionsMenu.SetButtonAnchorDefault();
            }
        }

        public void ActivatePuzzle(Puzzle puzzle)
        {
            _answerMade = false;
            // The panel is shown only when inactive, so back-to-back puzzles do not repeat the
            // fade and button move.
            if (!gameObject.activeSelf)
            {
                SetActive(true);
            }

            _instructions.text = puzzle.Instructions;
            _sceneController.AudioPrompts.EnqueueAudio(puzzle.InstructionsAudioKey);
            StartCoroutine(Animate());
        }

        public void HandleAnswer()
        {
            _answerMade = true;
        }

        private IEnumerator Animate()
        {
            // The panel is reset to vertical centre each time, so a new puzzle starts in the
            // middle even after the last one slid to the top.
            _panel.anchorMin = new Vector2(0, 0.5f);
            _panel.anchorMax = new Vector2(1, 0.5f);
            _panel.anchoredPosition = new Vector2(0, 0);
            _panel.pivot = new Vector2(0.5f, 0.5f);
            _instructionsGroup.alpha = 0;
            
            _instructionsGroup.DOFade(1, 0.5f);
            yield return new WaitForSeconds(3);
            // Over one second the anchors and pivot move to the top edge, with the panel sitting
            // 40 units below it.
            _panel.DOAnchorMin(new Vector2(0, 1), 1);
            _panel.DOAnchorMax(new Vector2(1, 1), 1);
            _panel.DOAnchorPos(new Vector2(0, -40), 1);
            _panel.DOPivot(new Vector2(0.5f, 1), 1);
            yield return new WaitForSeconds(1);

            // Play audio to tell people how to solve the puzzle.
            // If it hasn't been played today, play it right away.
            // Otherwise wait a while and play it only if no answer has been made yet.
            if (DateTime.Now.Date - SaveData.LastPuzzleHowToSolveTimestamp.Date >= TimeSpan.FromDays(1))
            {
                // This compares calendar dates, not elapsed time. If it was last played at 23:59
                // and it is now 00:01 the next day, the difference is one day, so the audio plays
                // at once.
                PlayHowToSolveAudio();
            }
            else
            {
                // Otherwise the player has ten seconds to answer before the hint is queued.
                yield return new WaitForSeconds(10);
                if (!_answerMade)
                {
                    PlayHowToSolveAudio();
                }
            }
        }

        private void PlayHowToSolveAudio()
        {
            _sceneController.AudioPrompts.EnqueueAudio(HowToAudioKey);
            // Storing the time whenever the audio plays makes later puzzles on the same day use
            // the delayed path.
            SaveData.LastPuzzleHowToSolveTimestamp = DateTime.Now;
        }
    }
}
