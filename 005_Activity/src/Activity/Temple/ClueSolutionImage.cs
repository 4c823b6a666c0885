/*
 * One selectable answer image on a puzzle object: it projects its clue's material through a decal
 * and selects itself once the player keeps it highlighted long enough. Callers call TickHiglight
 * on frames the player points at it and UpdateHighlighting every frame; a tick consumed by
 * UpdateHighlighting adds that frame's time, while a frame without one drains progress twice as
 * fast. Full fill invokes the answer callback given to SetClue and starts a cooldown that blocks
 * new ticks. The controller then marks it correct, which stops further highlighting, or incorrect,
 * which shows the incorrect image for two seconds.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

namespace Activity.Temple
{
    public class ClueSolutionImage : MonoBehaviour
    {
        [SerializeField] private DecalProjector _decal;
        [SerializeField] private Image _correctChoiceImage;
        [SerializeField] private Sprite _circleSprite;
        [SerializeField] private Sprite _checkmarkSprite;
        [SerializeField] private TMP_Text _correctChoiceText;
        [SerializeField] private Image _incorrectChoiceImage;
        [SerializeField] private Image _fillableHighlight;
        
        private const float TimeToSelect = 2.0f;
        private const float CooldownAfterSelection = 2.0f;
        
        public float TimeSpentHighlighted { get; private set; }
        private bool _pendingHighlightTick;
        private bool _correctlySelected;
        private float _selectionCooldown;
        
        private event Action OnSelect;

        public Clue Clue { get; private set; }

        private void OnEnable()
        {
            _correctChoiceImage.gameObject.SetActive(false);
            _incorrectChoiceImage.gameObject.SetActive(false);
            _pendingHighlightTick = false;
            TimeSpentHighlighted = 0f;
            _fillableHighlight.fillAmount = 0f;
        }

        public bool UpdateHighlighting(bool allowIncrease)
        {
            // The cooldown counts down on every call, even after a correct selection or while
            // idle, so TickHiglight is refused for two seconds after a selection.
            _selectionCooldown -= Time.deltaTime;
            
            // Stop updating if we're done
            if (_correctlySelected)
            {
                return false;
            }

            if (!_pendingHighlightTick && TimeSpentHighlighted <= 0f)
            {
                // Do nothing if we have no pending tick requests and not currently highlighting
                return false;
            }

            var isHighlighted = _pendingHighlightTick && allowIncrease;
            if (isHighlighted)
            {
                TimeSpentHighlighted += Time.deltaTime;
                _pendingHighlightTick = false;
            }
            else
            {
                // CooldownAfterSelection doubles as the drain rate, so progress falls by 2 seconds
                // per second while not highlighted.
                TimeSpentHighlighted -= CooldownAfterSelection * Time.deltaTime;
            }

            TimeSpentHighlighted = Mathf.Clamp(TimeSpentHighlighted, 0, TimeToSelect);
            var fillAmount = TimeSpentHighlighted / TimeToSelect;
            // The first 10% of the hold time shows nothing: at 1.0 s held, 1.0 / 2.0 = 0.5, minus
            // 0.1 gives 0.4, divided by 0.9 gives about 0.44; a full fill needs the whole 2
            // seconds.
            fillAmount = Mathf.Clamp01(fillAmount - 0.1f) / 0.9f;
            _fillableHighlight.fillAmount = fillAmount;

            // Also leave a fade behind it so the player can see they're on something
            var fadeColor = _fillableHighlight.color;
            // Alpha reaches 1 at half fill and keeps rising past it.
            fadeColor.a = fillAmount / 0.5f;
            _fillableHighlight.color = fadeColor;

            // Check if highlighting is finished
            if (fillAmount >= 1.0f)
            {
                TimeSpentHighlighted = 0f;
                _fillableHighlight.fillAmount = 0f;
                _selectionCooldown = CooldownAfterSelection;
                OnSelect?.Invoke();
                // Returns whether this frame counted as highlighted, including the frame that
                // completes the selection.
                return isHighlighted;
            }

            return isHighlighted;
        }

        public void SetClue(Clue clue, Action<ClueSolutionImage> onAnswer)
        {
            Clue = clue;
            _correctlySelected = false;
            _decal.material = clue.Material;
            // Clearing first keeps a reused image from also calling an earlier puzzle's handler.
            OnSelect = null;
            OnSelect += () => { onAnswer(this); };
        }

        public void TickHiglight()
        {
            if (_selectionCooldown > 0f)
            {
                return;
            }
            _pendingHighlightTick = true;
        }

        public void OnSelectCorrect(int solutionIndex, bool isOneStep)
        {
            // Blocks UpdateHighlighting until SetClue resets the flag.
            _correctlySelected = true;
            _correctChoiceImage.gameObject.SetActive(true);
            // Show either a checkmark or circle to represent how many times the player needs to select this choice
            _correctChoiceImage.sprite = isOneStep ? _checkmarkSprite : _circleSprite;
            // Use white for checkmark because it's more visible against green
            _correctChoiceImage.color = isOneStep ? Color.white : Color.green;
            // Only circles use the step number
            _correctChoiceText.text = isOneStep ? "" : (solutionIndex + 1).ToString();
        }

        public void OnSelectIncorrect()
        {
            _incorrectChoiceImage.gameObject.SetActive(true);
            StartCoroutine(HideIncorrectChoice());
        }

        private IEnumerator HideIncorrectChoice()
        {
            yield return new WaitForSeconds(CooldownAfterSelection);
            _incorrectChoiceImage.gameObject.SetActive(false);
        }
    }
}
