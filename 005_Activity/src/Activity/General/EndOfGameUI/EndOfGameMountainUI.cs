using DG.Tweening;
using General.Globals;
using General.Mountains;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AIAgent;
using I2.Loc;
using TMPro;
using UI.InGameUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Activity.General.EndOfGameUI
{
    /// <summary>
    /// End-of-activity mountain summary and milestone moment.
    /// </summary>
    public class EndOfGameMountainUI : MonoBehaviour
    {
        private static readonly int ShouldBeVisible = Animator.StringToHash("ShouldBeVisible");

        [SerializeField] private CanvasGroup _canvasGroup;

        // End of game congrats panel shown when reaching top of mountain
        [SerializeField] private CanvasGroup _congratsCanvas;
        [SerializeField] private Animator _congratsAnimator;
        [SerializeField] private Localize _congratsText;
        [SerializeField] private Localize _detailText;
        [SerializeField] private LocalizationParamsManager _detailParams;

        [SerializeField] private Button _nextMountainButton;
        [SerializeField] private RawImage _renderTexDisplay;
        [SerializeField] private CelebrationParticles _celebrationParticles;

        // Celebratory effect at the mountain's summit camp on completion.
        [SerializeField] private SummitReachedVfx _summitVfx;

        // Brief path-building sound while the mountain progress line draws.
        [SerializeField] private AudioClip _pathProgressSfx;
        private AudioSource _pathProgressSource;

        // Fallback narrator playback when the AI agent is not active
        private AudioSource _narratorSource;

        // Climb sequence reveal. Each card's mountain shows a name plate, then its climbing
        // visual reveals, camp by camp as the line is drawn by the count-up.
        [SerializeField] private Localize _mountainNameDisplay;
        [SerializeField] private Localize _mountainLocationDisplay;
        [SerializeField] private TMP_Text _timeText;

        // Display manager prefab used on stats screen
        [SerializeField] private MountainDisplayManager _endOfGameMountainPrefab;
        private MountainDisplayManager _inSceneMountain; // Instantiated from prefab displayed in scene
        private bool _isFinalMountain;
        private bool _hasShownAMountain;

        private Queue<EndOfGameMountainInfo> _mountainsToShow = new Queue<EndOfGameMountainInfo>();
        public Action OnFinished = () => { };
        private const string MountainParam = "MOUNTAIN";
        private const string MinutesParam = "MIN";
        private const string StartDateParam = "DATE_START";
        private const string EndDateParam = "DATE_END";
        private const string AllMountainsCompleteKey = "Mountain/UI/AllMntComplete";
        private const string ContinueKey = "Common/Continue";
        private Coroutine _preloadMountainCoroutine;
        private bool _pendingFirstMountainPreload;
        // Whether an AI agent message is playing during the mountain experience
        private bool _aiMessageActive;
        private bool _narratorFallbackActive;
        // Summit AI message closed via next climb (take on another) rather than done
        private bool _summitAIActive;

        // Helper for checking there are actually mountains to show before showing screen
        public bool ShouldShowMountainScreen => _mountainsToShow.Count > 0;

        private void Awake()
        {
            _nextMountainButton.onClick.AddListener(ShowNextMountain);
        }

        /// <summary>
        /// Instantiates the scene mountain even when the queue is empty, because
        /// ShowMountainProgress reads its render texture unconditionally. Only the head of the
        /// queue is peeked, so ShowEndOfGameMountain still dequeues it later.
        /// </summary>
        public void PreloadFirstMountain()
        {
            _inSceneMountain = Instantiate(_endOfGameMountainPrefab);

            if (!_mountainsToShow.Any()) { return; }

            EndOfGameMountainInfo mountain = _mountainsToShow.Peek();
            // Nothing in this file sets _pendingFirstMountainPreload to true, so as shown the
            // first mountain is always spawned again in ShowEndOfGameMountain rather than reusing
            // this preload.
            _preloadMountainCoroutine = StartCoroutine(PreloadMountain(mountain.Mountain));
        }

        public void ShowMountainProgress()
        {
            // The RawImage must be bound to the scene mountain's render texture before the first
            // mountain shows, so PreloadFirstMountain has to have run first or _inSceneMountain is
            // null here.
            _renderTexDisplay.texture = _inSceneMountain.GetComponentInChildren<MountainRenderTexture>().RenderTexture;
            ShowNextMountain();
        }

        public void ShowCongratsPanel(MountainStateAndData mountain)
        {
            // Allow user input if showing panel as there will be no further mountain progress events
            _congratsCanvas.blocksRaycasts = true;
            _congratsCanvas.interactable = true;
            _congratsAnimator.SetBool(ShouldBeVisible, true);

            // The congrats copy,
            // "You've reached the SUMMIT of {0} today! You climbed for {1} minutes ({2} - {3})".
            _detailParams.SetParameterValue(MountainParam, mountain.Mountain.NameKey);
            // Climbing time is formatted with the invariant culture so the minutes parameter does
            // not change with the device locale. The dates use the current culture's short date
            // format.
            _detailParams.SetParameterValue(MinutesParam, mountain.Mountain.ClimbingTime.ToString(CultureInfo.InvariantCulture));
            _detailParams.SetParameterValue(StartDateParam, mountain.CurrentState.StartTime.ToShortDateString());
            _detailParams.SetParameterValue(EndDateParam, mountain.CurrentState.EndTime.ToShortDateString());
        }

        public void HideCongratsPanel()
        {
            _congratsAnimator.SetBool(ShouldBeVisible, false);
            _congratsCanvas.blocksRaycasts = false;
            _congratsCanvas.interactable = false;
            _celebrationParticles.StopCelebration(0.5f);
        }

        public void SetEndOfGameMountainContent(List<EndOfGameMountainInfo> mountains)
        {
            _mountainsToShow = new Queue<EndOfGameMountainInfo>(mountains);
        }

        public void SetIsFinalAvailableMountain()
        {
            _isFinalMountain = true;
        }

        public void HideUI(float duration = 0f, Action onHidden = null)
        {
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;

            if (duration <= 0f)
            {
                _canvasGroup.alpha = 0;
                onHidden?.Invoke();
            }
            else
            {
                if (onHidden == null)
                {
                    // Fades use unscaled time so they still run while the game is paused with
                    // timeScale at zero.
                    _canvasGroup.DOFade(0f, duration).SetUpdate(isIndependentUpdate: true);
                }
                else
                {
                    _canvasGroup.DOFade(0f, duration)
                        .SetUpdate(isIndependentUpdate: true)
                        .OnComplete(() => onHidden());
                }
            }
        }

        /// <summary>
        /// Serves as the next-mountain button handler, the summit callback passed to the agent, and
        /// the first entry from ShowMountainProgress. It may therefore run while a summit agent
        /// message is still open.
        /// </summary>
        private void ShowNextMountain()
        {
            // If the AI experience leads into another mountain (user
            // taps "Take On Mountain"), close the agent message — and stop its audio —
            // before the mountain screen is shown.
            if (_summitAIActive)
            {
                Singleton<AIAgentManager>.Instance.HandleMountainSummitClosed();
                _summitAIActive = false;
                _aiMessageActive = false;
            }

            // If this is the final mountain and shown at least once already the end is reached
            if (_isFinalMountain && _hasShownAMountain)
            {
                ShowUI();
                _congratsText.gameObject.SetActive(false);
                _detailText.Term = AllMountainsCompleteKey;
                // After the final mountain the button is repointed so that the next tap finishes
                // the flow instead of showing another mountain. The removal matters because both
                // listeners would otherwise fire.
                _nextMountainButton.onClick.RemoveListener(ShowNextMountain);
                _nextMountainButton.onClick.AddListener(() => { OnFinished(); });
                _nextMountainButton.GetComponentInChildren<Localize>().Term = ContinueKey;
            }
            // Otherwise try to show the next mountain
            else
            {
                if (_mountainsToShow.Count == 0)
                {
                    OnFinished();
                }
                else
                {
                    StartCoroutine(ShowEndOfGameMountain(_mountainsToShow.Dequeue()));
                }
            }
        }

        private void ShowUI()
        {
            _canvasGroup.DOFade(1f, 0.5f).SetUpdate(isIndependentUpdate: true);
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
        }

        // The climb sequence — name plate, drawn path with camps appearing, session time count-up,
        // the path-building sound, the camp and summit moments, and the transition toward the next
        // mountain or the celebration.
        private IEnumerator ShowEndOfGameMountain(EndOfGameMountainInfo mountain)
        {
            _hasShownAMountain = true;

            // Name plate + location (set before the mountain reveal)
            _mountainNameDisplay.Term = mountain.Mountain.Mountain.NameKey;
            _mountainLocationDisplay.Term = mountain.Mountain.Mountain.LocationKey;

            // Shows the remaining time before the count-up starts, so the display begins at
            // StartTime and counts toward RemainingTime.
            SetDisplayedTime(mountain.StartTime);

            float startFill = mountain.Mountain.PrevState?.FractionComplete ?? 0f;
            float endFill = mountain.Mountain.CurrentState.FractionComplete;

            if (_pendingFirstMountainPreload)
            {
                _pendingFirstMountainPreload = false;

                if (_preloadMountainCoroutine != null)
                {
                    // Waits for PreloadMountain to clear the coroutine field when its spawn
                    // finishes; RevealMountain must not run against an unspawned visual.
                    yield return new WaitUntil(() => _preloadMountainCoroutine == null);
                }
                _preloadMountainCoroutine = null;
                _inSceneMountain.RevealMountain();
            }
            else
            {
                UnityEngine.Debug.Log("[EndOfGame] Mountain spawn");
                yield return _inSceneMountain.SpawnMountainVisual(mountain.Mountain, startFill, true);
            }

            // Reset UI for this mountain's reveal
            HideCongratsPanel();
            ShowUI();

            // The camp and encouragement moments only apply when the camper is still climbing a
            // mountain they have climbed before.
            // The very first progress to the first mountain is an explanation instead.
            bool isFirstMountainProgress = startFill == 0f && SingletonC<MountainManager>.Instance.CompletedMountainCount == 0;

            // Explanation audio on the first mountain
            if (isFirstMountainProgress)
            {
                PlayMountainNarrator(
                    "Audio/Mountain/FirstExplanation",
                    "When completing activities, your time spent contributes towards some impressive feat like climbing Mt Washington. Can you reach the summit?");
            }

            // Camp milestone (resuming on a climbed mountain): detect whether the session passes a camp
            int campToReach = -1;
            if (!isFirstMountainProgress && !mountain.Mountain.CurrentState.IsComplete)
            {
                List<float> camps = mountain.Mountain.Mountain.CampPositionsFractional;
                // The loop does not break, so when one session passes several camps, the last camp
                // passed wins and only that camp is announced. For example, with camps at 0.3 and
                // 0.6 and a fill going from 0.2 to 0.7, camp index 1 is announced.
                for (int i = 0; i < camps.Count; i++)
                {
                    if (startFill < camps[i] && endFill >= camps[i])
                    {
                        campToReach = i;
                    }
                }
            }

            // Let the mountain reveal animation and session-begin breath before the climb
            yield return new WaitForSecondsRealtime(2f);

            // Climb (count-up): drive both the displayed time and the drawn path over one duration,
            // so the path reaches its next camp at the minutes milestone
            TimeSpan climbedBefore = mountain.StartTime - mountain.RemainingTime;
            // The duration scales with minutes climbed but is held between 1.5 and 3 seconds. For
            // example, 2.5 minutes gives 2 seconds, 1 minute gives 1.5, and 10 minutes gives 3.
            // The time and path tweens share this duration and ease so that they stay in step.
            float displayTime = Mathf.Clamp((float)climbedBefore.TotalMinutes * 0.8f, 1.5f, 3f);

            DOVirtual.Float((float)mountain.StartTime.TotalSeconds, (float)mountain.RemainingTime.TotalSeconds, displayTime,
                v => { SetDisplayedTime(TimeSpan.FromSeconds(v)); })
                .SetEase(Ease.OutSine)
                .SetUpdate(isIndependentUpdate: true);

            PlayPathProgressSfx();

            List<float> campPositionsList = mountain.Mountain.Mountain.CampPositionsFractional;
            // This is a local copy so the tween callback can reset it to -1 after firing and
            // announce the camp only once. It leaves campToReach intact for the encouragement
            // check later.
            int campReachedTrigger = campToReach;

            DOVirtual.Float(startFill, endFill, displayTime, v =>
            {
                _inSceneMountain.CurrentMountain.UpdateMountain(mountain.Mountain, v);

                // Camp milestone trigger when the drawn path passes the camp
                if (campReachedTrigger >= 0 && v >= campPositionsList[campReachedTrigger])
                {
                    string campKey = $"Audio/Mountain/{mountain.Mountain.Mountain.ID}/Camp{campReachedTrigger + 1}";
                    PlayMountainNarrator(campKey, $"You've reached Camp {campReachedTrigger + 1}!");
                    campReachedTrigger = -1;
                }
            })
            .SetEase(Ease.OutSine)
            .SetUpdate(isIndependentUpdate: true)
            .OnStart(() =>
            {
                // The path sound is scheduled when the path tween starts, so its fade ends
                // together with the drawn line.
                FadeOutPathProgressSfx(displayTime);
            })
            .OnComplete(() =>
            {
                if (mountain.Mountain.CurrentState.IsComplete)
                {
                    // Celebratory effect at the mountain's summit camp
                    PlaySummitVfx();
                }
            });

            // The extra 1.5 seconds gives the line time to settle and any camp narration time to
            // begin before its completion is awaited.
            yield return new WaitForSecondsRealtime(displayTime + 1.5f);

            // Camp milestone follow-up audio: wait for the narrator to finish when the agent is
            // active, otherwise wait for the fallback player.
            if (_aiMessageActive)
            {
                UnityEngine.Debug.Log("[EndOfGame] Mountain AI wait");
                yield return EndOfGameWaits.WaitUntilBounded(
                    () => !Singleton<AIAgentManager>.Instance.IsDisplayingMessage,
                    EndOfGameWaits.MaxExternalWaitSeconds,
                    "[EndOfGame] Mountain AI wait timed out");
                _aiMessageActive = false;
            }

            // Both waits may run when the agent is active and a fallback had also been started.
            // Each wait gives up after MaxExternalWaitSeconds, so a missing finish signal cannot
            // stall the climb.
            if (_narratorFallbackActive)
            {
                UnityEngine.Debug.Log("[EndOfGame] Mountain narrator wait");
                yield return EndOfGameWaits.WaitUntilBounded(
                    () => _narratorSource == null || !_narratorSource.isPlaying,
                    EndOfGameWaits.MaxExternalWaitSeconds,
                    "[EndOfGame] Mountain narrator wait timed out");
                _narratorFallbackActive = false;
            }

            if (mountain.Mountain.CurrentState.IsComplete)
            {
                UnityEngine.Debug.Log("[EndOfGame] Mountain summit, await user");

                // Summit reached: show the congrats panel and the summit narration
                ShowCongratsPanel(mountain.Mountain);

                string summitKey = $"Audio/Mountain/{mountain.Mountain.Mountain.ID}/Summit";
                string summitFallbackText = NarratorAudio.GetTranscript(summitKey)
                    ?? "Congratulations on reaching the summit! Ready for the next climb?";

                // On the agent path, ShowNextMountain is handed over as the continue callback and
                // the summit flags are set. ShowNextMountain uses these flags to close the agent
                // message before it moves on.
                if (AIAgentManager.IsAgentActive)
                {
                    // Delivered in the AI "events-focused" experience at the summit screen
                    Singleton<AIAgentManager>.Instance.HandleMountainSummitOpened(summitFallbackText, summitKey, ShowNextMountain);
                    _summitAIActive = true;
                    _aiMessageActive = true;
                }
                else
                {
                    // Fallback takes are hard-cut: the next mountain's climb replaces the audio.
                    PlayNarratorFallback(summitKey);
                }
                // Await the user tapping the action (legend / next climb / done)
                // The action handlers invoke OnFinished when the next step is allowed
            }
            else
            {
                // Closing encouragement: only for mid-mountain, camp-free sessions on a climbed mountain
                if (!isFirstMountainProgress && campToReach < 0 && endFill > startFill)
                {
                    yield return PlayClosingEncouragement(mountain.Mountain.Mountain, endFill);
                }

                // On to the next mountain, if any
                yield return new WaitForSecondsRealtime(1f);
                OnFinished();
            }
        }

        // Plays a random encouragement variant for minutes-until-the-next-milestone and waits
        // for it to complete. minutes-until-milestone = climbing time * (milestone - current fill).
        private IEnumerator PlayClosingEncouragement(Mountain mountain, float currentFill)
        {
            float nextMilestone = GetNextMilestoneFill(mountain, currentFill);
            int minutesToGo = Mathf.CeilToInt((nextMilestone - currentFill) * mountain.ClimbingTime);
            // A ceiling with a floor of 1 means a gap smaller than one minute is still announced
            // as 1 minute, never 0.
            if (minutesToGo < 1) { minutesToGo = 1; }

            string key = GetEncouragementNarratorKey(minutesToGo);
            PlayMountainNarrator(key, null);

            if (_aiMessageActive)
            {
                UnityEngine.Debug.Log("[EndOfGame] Mountain AI wait");
                yield return EndOfGameWaits.WaitUntilBounded(
                    () => !Singleton<AIAgentManager>.Instance.IsDisplayingMessage,
                    EndOfGameWaits.MaxExternalWaitSeconds,
                    "[EndOfGame] Mountain AI wait timed out");
                _aiMessageActive = false;
            }

            if (_narratorFallbackActive)
            {
                UnityEngine.Debug.Log("[EndOfGame] Mountain narrator wait");
                yield return EndOfGameWaits.WaitUntilBounded(
                    () => _narratorSource == null || !_narratorSource.isPlaying,
                    EndOfGameWaits.MaxExternalWaitSeconds,
                    "[EndOfGame] Mountain narrator wait timed out");
                _narratorFallbackActive = false;
            }
        }

        // Drives an agent-capable moment (camp, summit) through the AI experience when the
        // agent is active; otherwise plays the matching narrator audio through the fallback player.
        // fallbackDisplayText is the transcript used when the narrator key has none.
        private void PlayMountainNarrator(string narratorKey, string fallbackDisplayText = null)
        {
            AudioClip clip = NarratorAudio.GetClip(narratorKey);
            // A narrator key with no clip is silently skipped, even on the agent path, so no
            // transcript-only agent message is ever shown.
            if (clip == null)
            {
                return;
            }

            if (AIAgentManager.IsAgentActive)
            {
                // The transcript is taken from the narrator's own transcript, then the caller's
                // text, then an empty string, so the agent never receives null.
                string transcript = NarratorAudio.GetTranscript(narratorKey) ?? fallbackDisplayText ?? string.Empty;
                Singleton<AIAgentManager>.Instance.HandleMountainScreenOpened(transcript, narratorKey);
                _aiMessageActive = true;
            }
            else
            {
                PlayNarratorFallback(clip);
            }
        }

        private void PlayNarratorFallback(string narratorKey)
        {
            AudioClip clip = NarratorAudio.GetClip(narratorKey);
            if (clip == null) { return; }
            PlayNarratorFallback(clip);
        }

        private void PlayNarratorFallback(AudioClip clip)
        {
            if (_narratorSource == null)
            {
                // The audio source is created lazily and reused. Each new take replaces the clip,
                // which cuts off any narration still playing.
                _narratorSource = gameObject.AddComponent<AudioSource>();
                _narratorSource.playOnAwake = false;
            }
            _narratorSource.clip = clip;
            _narratorSource.Play();
            _narratorFallbackActive = true;
        }

        // Next camp the closing encouragement must encourage toward; the summit when no camp is ahead.
        private static float GetNextMilestoneFill(Mountain mountain, float currentFill)
        {
            List<float> camps = mountain.CampPositionsFractional;
            foreach (float position in camps)
            {
                if (position > currentFill) { return position; }
            }
            // When no camp lies beyond the current fill, the summit at 1 is the next milestone.
            return 1f;
        }

        // N minutes-to-go + random variant key (Audio/Mountain/Encouragement/<key>_<variant>)
        private static string GetEncouragementNarratorKey(int minutesToGo)
        {
            string bracket;
            int variants;
            if (minutesToGo <= 5) { bracket = "5min"; variants = 3; }
            else if (minutesToGo <= 10) { bracket = "10min"; variants = 3; }
            else if (minutesToGo <= 15) { bracket = "15min"; variants = 2; }
            else if (minutesToGo <= 20) { bracket = "20min"; variants = 2; }
            else if (minutesToGo <= 25) { bracket = "25min"; variants = 1; }
            else { bracket = "30min"; variants = 1; }

            // The integer Range upper bound is exclusive, so the variant runs from 1 to the
            // variant count inclusive.
            int variant = UnityEngine.Random.Range(1, variants + 1);
            return $"Audio/Mountain/Encouragement/{bracket}_{variant}";
        }

        private IEnumerator PreloadMountain(MountainStateAndData mountain)
        {
            float prevFraction = mountain.PrevState?.FractionComplete ?? 0f;
            yield return _inSceneMountain.SpawnMountainVisual(mountain, prevFraction, reveal: false);
            _preloadMountainCoroutine = null;
        }

        // Brief path-building sound while the mountain progress line draws.
        private void PlayPathProgressSfx()
        {
            if (_pathProgressSfx == null) { return; }

            if (_pathProgressSource == null)
            {
                _pathProgressSource = gameObject.AddComponent<AudioSource>();
            }

            _pathProgressSource.clip = _pathProgressSfx;
            _pathProgressSource.volume = 1f;
            _pathProgressSource.Play();
        }

        private void FadeOutPathProgressSfx(float tweenDuration)
        {
            if (_pathProgressSource == null || !_pathProgressSource.isPlaying) { return; }

            // Brief fade timed to finish as the progress line finishes drawing,
            // so it does not play over the summit or motivation audio.
            const float fadeDuration = 0.25f;
            // The fade starts 0.25 seconds before the tween ends. For example, a 2 second tween
            // starts its fade at 1.75 seconds. A tween shorter than 0.25 seconds fades at once.
            float startDelay = Mathf.Max(0f, tweenDuration - fadeDuration);

            _pathProgressSource.DOFade(0f, fadeDuration)
                .SetUpdate(isIndependentUpdate: true)
                .SetDelay(startDelay)
                .OnComplete(() =>
                {
                    _pathProgressSource.Stop();
                    // Volume is restored after stopping so that the next PlayPathProgressSfx is
                    // not silent.
                    _pathProgressSource.volume = 1f;
                });
        }

        private void SetDisplayedTime(TimeSpan time)
        {
            // Shows total minutes, so times of an hour or more count on past 59. For example,
            // 1:05:09 displays as 65:09.
            _timeText.text = string.Format("{0}:{1:00}", (int)time.TotalMinutes, time.Seconds);
        }

        // Trigger the summit celebration as the mountain completes. The emitter is positioned
        // at the summit camp's world position (shared mapping via MountainVisual.SummitWorldPosition),
        // projected through the camera that renders the progressive path.
        private void PlaySummitVfx()
        {
            if (_summitVfx == null || _inSceneMountain == null) { return; }

            MountainVisual visual = _inSceneMountain.CurrentMountain;
            MountainRenderTexture renderTexture = _inSceneMountain.GetComponentInChildren<MountainRenderTexture>();
            if (visual == null || renderTexture == null) { return; }

            Camera cam = renderTexture.GetComponent<Camera>();
            if (cam == null) { return; }

            // Project the mountain's world summit position into the displayed RawImage's UV space.
            Vector3 viewport = cam.WorldToViewportPoint(visual.SummitWorldPosition);

            // Bilinear interpolation over the RawImage's world corners gives the UI-space position.
            RectTransform rect = _renderTexDisplay.rectTransform;
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);

            // Corners come in the order bottom-left, top-left, top-right, bottom-right. Lerping 0
            // to 3 and 1 to 2 by x gives the bottom and top edges, and y then picks the point
            // between them.
            Vector3 bottom = Vector3.Lerp(corners[0], corners[3], viewport.x);
            Vector3 top = Vector3.Lerp(corners[1], corners[2], viewport.x);
            Vector3 worldAtSummit = Vector3.Lerp(bottom, top, viewport.y);

            _summitVfx.Play(worldAtSummit);
        }
    }
}
