/*
 * Draws one numbered level bubble. Its look comes from stacked canvas groups that cross-fade by
 * state, inside an outer group that the row fades, moves and scales as a whole.
 */
using System.Collections.Generic;
using DG.Tweening;
using General.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace General.ChallengeLevel.UI
{
    public class ChallengeLevelUIDisplay : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Controls the overall visibility/fade of the level display.
        /// </summary>
        [SerializeField] private CanvasGroup _overallCanvas;
        [SerializeField] private CanvasGroup _normalCanvas;
        [SerializeField] private CanvasGroup _selectedCanvas;
        [SerializeField] private CanvasGroup _newlyUnlockedCanvas;
        [SerializeField] private Image _lockIcon;
        [SerializeField] private List<TextMeshProUGUI> _numberDisplays = new List<TextMeshProUGUI>();
        #endregion

        #region Properties

        /// <summary>
        /// Set before the Disabled check, so even a switched-off bubble reports its state. The row
        /// reads it to spot a locked level.
        /// </summary>
        public LevelDisplayState CurrentState { get; private set; }

        #endregion
        
        #region Public Methods

        public RectTransform RectTransform => (RectTransform)transform;

        public int Level { get; private set; }

        /// <summary>
        /// A Disabled bubble is switched off and keeps its previous Level. Otherwise every number
        /// text gets the level and the canvases snap to the start state without tweens. The
        /// newly-unlocked canvas is left as authored.
        /// </summary>
        public void SetUp(int level, LevelDisplayState startState)
        {
            CurrentState = startState;
            if (startState == LevelDisplayState.Disabled)
            {
                gameObject.SetActive(false);
                return;
            }

            Level = level;
            foreach (TextMeshProUGUI display in _numberDisplays)
            {
                display.text = level.ToString();
            }

            bool selected = startState == LevelDisplayState.Selected;
            _normalCanvas.alpha = selected ? 0 : 1;
            _selectedCanvas.alpha = selected ? 1 : 0;
            _lockIcon.SetAlpha(startState == LevelDisplayState.Locked ? 1 : 0);
        }

        public void ChangeStates(LevelDisplayState newState, float duration)
        {
            CurrentState = newState;
            // Running fades are killed first so that a quick second change does not fight the
            // first. Locked keeps the normal canvas visible with the lock icon faded in over it.
            bool isNormal = newState is LevelDisplayState.Normal or LevelDisplayState.Locked; //Locked state behind normal to be shown
            
            bool isSelected = newState == LevelDisplayState.Selected;
            bool isNewlyUnlocked = newState == LevelDisplayState.NewlyUnlocked;
            bool isLocked = newState == LevelDisplayState.Locked;

            _normalCanvas.DOKill();
            _selectedCanvas.DOKill();
            _newlyUnlockedCanvas.DOKill();
            _lockIcon.DOKill();
            
            _normalCanvas.DOFade(isNormal ? 1 : 0, duration).SetUpdate(true);
            _selectedCanvas.DOFade(isSelected ? 1 : 0, duration).SetUpdate(true);
            _newlyUnlockedCanvas.DOFade(isNewlyUnlocked ? 1 : 0, duration).SetUpdate(true);
            _lockIcon.DOFade(isLocked ? 1 : 0, duration).SetUpdate(true);
        }
        
        /// <summary>
        /// Killing the previous overall fade first means the latest target alpha wins.
        /// </summary>
        public void SetOverallFade(float targetAlpha, float duration = 0f)
        {
            _overallCanvas.DOKill();
            _overallCanvas.DOFade(targetAlpha, duration).SetUpdate(true);
        }
        
        /// <summary>
        /// Moves, scales and fades together over one duration. It kills tweens on both the outer
        /// canvas and the transform, so it also cancels a pending SetOverallFade.
        /// </summary>
        public void MoveScaleFade(Vector2 targetPos, float targetAlpha, float targetScale, float duration)
        {
            _overallCanvas.DOKill();
            RectTransform.DOKill();
            RectTransform.DOAnchorPos(targetPos, duration).SetUpdate(true);
            RectTransform.DOScale(targetScale, duration).SetUpdate(true);
            _overallCanvas.DOFade(targetAlpha, duration).SetUpdate(true);
        }
        
        #endregion
    }
}
