/*
 * Drives a VideoPlayer that renders into a per-instance copy of a render texture shown on a
 * RawImage, with play/pause, scrubbing, looping, volume, mute, subtitles and an animated
 * full-screen mode. Start wires up the texture, the volume sync and the end-of-clip callback, and
 * records the layout positions that full-screen mode later animates between. SetClip loads a clip
 * and its subtitles before Play. Each frame while playing, Update refreshes the time text, the
 * subtitle line and the playhead. The end of a clip and Stop both run VideoComplete, which resets
 * the UI, leaves full screen, raises OnVideoComplete and then either replays or frees the texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using General;
using General.Extensions;
using General.Globals;
using GlobalBehaviours;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.Video;

namespace UI.Agenda.SimpleVideoPlayer
{
    /// <summary>
    /// VideoManager controls a video being played on a RawImage UI element.
    /// The prefab includes the ability to pause, loop, mute, along with playhead and subtitles.
    /// SetClip() assigns your VideoClip object, and slots in its length data in the UI.
    /// </summary>
    public class VideoManager : MonoBehaviour
    {
        [SerializeField] private Sprite m_PlaySprite;
        [SerializeField] private Sprite m_PauseSprite;
        [SerializeField] private Image m_PlayPauseBG;
        [SerializeField] private Button m_CircularPlayButton;
        [SerializeField] private VideoPlayer m_VideoPlayer;
        [SerializeField] private Text m_CurrentTime;
        [SerializeField] private Text m_TotalTime;
        [SerializeField] private Slider m_CurrentTimeSlider;
        [SerializeField] private Slider m_InteractiveSlider;
        [SerializeField] private RawImage m_RawImage;
        [SerializeField] private RenderTexture m_RenderTexture;
        [SerializeField] private Image m_background;
        [SerializeField] private GameObject bottomNav;
        [SerializeField] private Slider _volumeSlider = default;
        [SerializeField] private Image _volumeImage;
        [SerializeField] private Sprite _fullVolumeSprite;
        [SerializeField] private Sprite _lowVolumeSprite;
        [SerializeField] private Sprite _offVolumeSprite;
        [SerializeField] private Image m_LoopImage;
        [SerializeField] private Color32 m_Loop_Enabled;
        [SerializeField] private Color32 m_Loop_Disabled;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_AutoPlayAtStart;
        [SerializeField] private Image m_SoundImage; // icon graphic
        [SerializeField] private Sprite m_SoundOn; // tex for on
        [SerializeField] private Sprite m_SoundOff; // tex for off
        [SerializeField] private bool subtitles;
        [SerializeField] private TextMeshProUGUI subtitleText;
        [SerializeField] private GameObject subtitlePanel; // panel for subtitles
        [SerializeField] private bool fullScreenOnPlay;
        [SerializeField] private RectTransform videoDisplayRoot;
        [SerializeField] private ProceduralImage VideoFullScreenBackground;
        [SerializeField] private ProceduralImage shadow;
        [SerializeField] private bool _pauseOnClick = true;
        /// <summary>
        /// Subtitle lines keyed by whole seconds from the clip start, filled by LoadSubtitles and
        /// cleared on every SetClip.
        /// </summary>
        private readonly Dictionary<int, string> lines = new();
        /// <summary>
        /// Both events start with an empty handler, so they can be invoked without a null check.
        /// </summary>
        public event Action<bool> OnFullScreen = a => { };
        private bool videoFullScreen;
        private Vector2 originalOffsetMax;
        private Vector2 originalOffsetMin;
        private RectTransform bottomNavTransform;
        private RectTransform subtitlePanelRect;
        /// <summary>
        /// Nav bar and subtitle panel targets are captured once in SetFullScreenValues; the
        /// on-screen and visible positions sit 135 units above where the elements start.
        /// </summary>
        private Vector2 bottomNavOffScreenPosition;
        private Vector2 bottomNavOnScreenPosition;
        private Vector2 subtitlePanelBottomNavVisiblePosition;
        private Vector2 subtitlePanelBottomNavNotVisiblePosition;
        /// <summary>
        /// The running size transition and its two tweens, kept so a new transition can stop them
        /// first.
        /// </summary>
        private Coroutine fullScreenCoroutine;
        private Vector2 currentOffsetMax;
        private Vector2 currentOffsetMin;
        private Tweener maxTween;
        private Tweener minTween;

        public bool _videoComplete { get; private set; }
        public event Action<bool> OnVideoComplete = a => { };

        private float ClipLength
        {
            get
            {
                // Zero when no clip is assigned, so the time text and slider maxima read zero
                // instead of failing.
                if (m_VideoPlayer.clip != null)
                    return (float)m_VideoPlayer.clip.length;
                else return 0.0f;
            }
        }
        // Use this for initialization
        private void Start()
        {
            // Instantiate makes a private copy of the assigned texture, so several players in one
            // scene don't draw into the same asset, and the later Release calls free only this
            // copy.
            m_RenderTexture = Instantiate(m_RenderTexture);
            m_RawImage.texture = m_RenderTexture;
            m_VideoPlayer.targetTexture = m_RenderTexture;
            m_CurrentTimeSlider.value = 0;
            m_InteractiveSlider.value = 0;
            _volumeSlider.onValueChanged.AddListener(SetVolume);
            // Volume is shared with the global button set: the slider writes through SetVolume,
            // and global changes come back through UpdateVolume, which is unsubscribed in
            // OnDestroy.
            Singleton<GlobalButtonSet>.Instance.OnGameVolumeChanged += UpdateVolume;
            UpdateVolume(AudioListener.volume);
            m_VideoPlayer.loopPointReached += VideoComplete;
            // Must run before any full-screen exit, which tweens back to the offsets captured
            // here.
            SetFullScreenValues();
            if (m_AutoPlayAtStart)
            {
                Play();
            }
        }

        //Control the playhead
        private void Update()
        {
            //Update the video playhead
            if (m_VideoPlayer.isPlaying)
            {
                // Runs only while playing, so a paused video keeps its last time, subtitle and
                // playhead.
                SetCurrentTimeUI();
                MovePlayHead();
            }
        }

        private void SetFullScreenValues()
        {
            originalOffsetMax = videoDisplayRoot.offsetMax;
            originalOffsetMin = videoDisplayRoot.offsetMin;
            bottomNavTransform = bottomNav.GetComponent<RectTransform>();
            // Example: a nav bar anchored at y = -135 gets an on-screen target of 0 and keeps -135
            // as its off-screen target.
            bottomNavOnScreenPosition = new Vector2(bottomNavTransform.anchoredPosition.x, bottomNavTransform.anchoredPosition.y + 135f);
            bottomNavOffScreenPosition = new Vector2(bottomNavTransform.anchoredPosition.x, bottomNavTransform.anchoredPosition.y);
            subtitlePanelRect = subtitlePanel.GetComponent<RectTransform>();
            subtitlePanelBottomNavVisiblePosition = new Vector2(subtitlePanelRect.anchoredPosition.x, subtitlePanelRect.anchoredPosition.y + 135f);
            subtitlePanelBottomNavNotVisiblePosition = new Vector2(subtitlePanelRect.anchoredPosition.x, subtitlePanelRect.anchoredPosition.y);
        }

        private void SetVolume(float value) => Singleton<GlobalButtonSet>.Instance.SetGameVolumeSlider(value);
        private void UpdateVolume(float volume) 
        {
            // Set without notify, so syncing the slider from a global change doesn't call
            // SetVolume and echo the value back.
            _volumeSlider.SetValueWithoutNotify(volume);
            if (volume > 0)
            {
                // Example: 0.3 shows the low sprite, 0.5 the full one, and exactly 0 the off
                // sprite.
                _volumeImage.sprite = volume > 0.4f ? _fullVolumeSprite : _lowVolumeSprite;
            }
            else
            {
                _volumeImage.sprite = _offVolumeSprite;
            }

            // Only audio track 0 is driven; volume and mute here both act on that track.
            m_VideoPlayer.SetDirectAudioVolume(0, volume);

            if(volume > 0)
            {
                // Raising the volume above zero also clears mute, but lowering it to zero does not
                // set mute.
                SetMute(false);
            }
        }

        public void OnClick_Loop()
        {
            // Looping is applied in VideoComplete, which replays the clip when this flag is set.
            m_Loop = !m_Loop;
            if (m_Loop)
            {
                m_LoopImage.color = m_Loop_Enabled;
            }
            else
            {
                m_LoopImage.color = m_Loop_Disabled;
            }
        }

        public void OnClick_ToggleMute()
        {
            var isMuted = m_VideoPlayer.GetDirectAudioMute(0);

            // Inverts the player's current mute state on track 0.
            isMuted = isMuted == false;

            SetMute(isMuted);
        }

        private void SetMute(bool isMute)
        {
            if (isMute)
            {
                m_SoundImage.sprite = m_SoundOff;
            }
            else
            {
                m_SoundImage.sprite = m_SoundOn;
            }
            m_VideoPlayer.SetDirectAudioMute(0, isMute);
        }

        public void OnClick_PlayPause()
        {
            // When _pauseOnClick is false every click goes to Play, even during playback. Unlike
            // Pause, this path doesn't slide the nav bar back in.
            if(_pauseOnClick && m_VideoPlayer.isPlaying)
            {
                m_VideoPlayer.Pause();
                SetIsPlayingSprite(false);
            }
            else
            {
                Play();
            }
        }

        public void Play()
        {
            SetIsPlayingSprite(true);

            if (subtitles)
            {
                subtitlePanel.SetActive(true);
            }

            m_VideoPlayer.Play();
            SetTotalTimeUI();

            // Entering full screen slides the nav bar out by itself; if the video is already full
            // screen, only the slide is needed.
            if(fullScreenOnPlay)
            {
                SetFullScreenMode(true);
            }
            else if(videoFullScreen)
            {
                SlideNavBarOut();
            }
        }

        public void Pause()
        {
            SetIsPlayingSprite(false);
            m_VideoPlayer.Pause();
            // Pausing in full screen brings the nav bar back on screen with its time labels shown.
            if(videoFullScreen)
            {
                SlideNavBarIn(true);
            }
        }

        public void OnClickVideoImage()
        {
            if(_pauseOnClick && m_VideoPlayer.isPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void Stop()
        {
            // Loop is switched off for the VideoComplete call so that Stop really stops instead of
            // replaying, then restored so the user's loop choice survives.
            var loop = m_Loop;
            m_Loop = false;
            VideoComplete(m_VideoPlayer);
            m_Loop = loop;
        }

        public void SetClip(VideoClip clip, string subtitleKey = null)
        {
            if (clip == null)
            {
                Debug.LogError("Null video clip");
            }

            lines.Clear();
            // Cleared before loading so lines from the previous clip never show for the new one; a
            // null key loads no subtitle lines.
            if (subtitles && subtitleKey != null) LoadSubtitles(subtitleKey);

            // A new clip starts paused, with the playhead at zero and the completion flag cleared.
            _videoComplete = false;
            m_CurrentTimeSlider.value = 0;
            m_InteractiveSlider.value = 0;
            m_VideoPlayer.clip = clip;
            SetIsPlayingSprite(false);
            SetTotalTimeUI();
        }

        public void SetBackground(Sprite background)
        { 
            m_background.sprite = background;
        }

        // - SET THE SPRITE -
        private void SetIsPlayingSprite(bool isActive)
        {
            // The play/pause button shows the pause icon while playing, and the large circular
            // play button is visible only while not playing.
            m_PlayPauseBG.sprite = isActive ? m_PauseSprite : m_PlaySprite;
            if (isActive)
            {
                m_CircularPlayButton.gameObject.SetActive(false);
            }
            else
            {
                m_CircularPlayButton.gameObject.SetActive(true);
            }
            SubtitlesOnOff();
        }

        private void SetCurrentTimeUI()
        {
            // The time is truncated to whole seconds before splitting. Example: 125.7 s gives 2
            // and 5, shown as "02 : 05".
            var m_Minutes_current = (int)m_VideoPlayer.time / 60;
            var m_Seconds_current = (int)m_VideoPlayer.time % 60;
            var timeString = Mathf.Floor(m_Minutes_current).ToString("00") + " : " + Mathf.Floor(m_Seconds_current).ToString("00");
            m_CurrentTime.text = timeString;

            if (subtitles)
            {
                // Searches backwards from the current second for the most recent subtitle key.
                // Example: at 7.6 s with keys 0 and 5, seconds 7 and 6 miss, so key 5's line is
                // shown. If no key is at or below the time, the loop ends at -1 and the text keeps
                // its previous value.
                int wholeSeconds = (int)Math.Floor(m_VideoPlayer.time);
                string line = GetSubtitleText(wholeSeconds);

                var foundSubtitle = false;

                while (!foundSubtitle && wholeSeconds >= 0)
                {
                    // An empty string means no entry, so a subtitle whose line is empty is also
                    // skipped.
                    if (!line.Equals(""))
                    {
                        subtitleText.text = line;
                        foundSubtitle = true;
                    }
                    else
                    {
                        wholeSeconds--;
                        line = GetSubtitleText(wholeSeconds);
                    }
                }
            }
        }

        private void SetTotalTimeUI()
        {
            // Example: a 125.4 s clip gives 2.09 minutes, floored to 2, and 5.4 seconds, printed
            // as "02 : 05".
            var minutesTotal = ClipLength / 60;
            var secondsTotal = ClipLength % 60;

            m_TotalTime.text = string.Format("{0:00} : {1:00}", Mathf.Floor(minutesTotal), secondsTotal);
        }

        private void MovePlayHead()
        {
            // Max values are reset every frame from the clip length; the draggable slider uses the
            // floored length, e.g. 125 for a 125.4 s clip.
            m_CurrentTimeSlider.value = (float)m_VideoPlayer.time;
            m_CurrentTimeSlider.maxValue = ClipLength;
            m_InteractiveSlider.maxValue = Mathf.Floor(ClipLength);
        }

        //Control the scene slider when the scene playhead is dragged
        public void ScrubBarHeadMove()
        {
            // Called while dragging; the display slider copies the drag value so both sliders stay
            // aligned, and a scrub on a paused video starts playback.
            m_CurrentTimeSlider.value = m_InteractiveSlider.value;
            m_VideoPlayer.time = m_InteractiveSlider.value;

            if (!m_VideoPlayer.isPlaying)
            {
                m_VideoPlayer.Play();
                SetIsPlayingSprite(true);
            }
        }

        //Reset the GUI play state when the video finishes
        void VideoComplete(VideoPlayer vp)
        {
            // Runs both from the player's loopPointReached event and from Stop.
            m_CurrentTimeSlider.value = 0;
            m_InteractiveSlider.value = 0;
            vp.Stop();
            SetIsPlayingSprite(false);
            // The full-screen exit starts before OnVideoComplete is raised, and the event is
            // raised on every completion, looped ones included.
            if (videoFullScreen)
            {
                SetFullScreenMode(false);
            }
            _videoComplete = true;
            OnVideoComplete.Invoke(true);
            if (m_Loop)
            {
                m_CurrentTimeSlider.value = 0;
                m_InteractiveSlider.value = 0;
                Play();
            }
            else
            {
                if(subtitles) subtitlePanel.SetActive(false);
                // Only a non-looping finish releases the render texture's GPU memory; when
                // looping, the texture is kept for the replay.
                vp.targetTexture.Release();
            }
        }

        private string GetSubtitleText(int key)
        {
            string line;
            // Missing keys return an empty string, which SetCurrentTimeUI treats as no subtitle.
            if (lines.TryGetValue(key, out line))
            {
                return line;
            }
            else
            {
                return string.Empty;
            }
        }

        private void SubtitlesOnOff()
        {
            if (subtitles)
            {
                subtitleText.gameObject.SetActive(true);
            }
            else
            {
                subtitleText.gameObject.SetActive(false);
            }
        }

        private void LoadSubtitles(string subtitleKey)
        {
            // The key names a localized TextAsset holding JSON shaped like SubtitleArray; when a
            // key repeats, the later line wins.
            var subtitleFile = subtitleKey.GetLocalizedObject<TextAsset>();

            var subtitles = JsonUtility.FromJson<SubtitleArray>(subtitleFile.text);
            foreach (var subtitle in subtitles.lines)
            {
                lines[subtitle.key] = subtitle.line;
            }
        }

        public void SetFullScreenMode(bool setFullScreen)
        {
            // Repeated calls with the current state do nothing, so Play with fullScreenOnPlay can
            // run on every resume.
            if (setFullScreen == videoFullScreen)
            {
                return;
            }

            if (setFullScreen)
            {
                // Zero offsets stretch the display over the full area of its anchors.
                SetVideoSize(new Vector2(0, 0), new Vector2(0, 0));
                // The flag is set before SlideNavBarOut, which only acts while in full screen.
                videoFullScreen = true;
                SlideNavBarOut();
                OnFullScreen(true);
                VideoFullScreenBackground.color = new Color32(65, 93, 200, 255);
                shadow.color = new Color32(0, 0, 0, 255);
            }
            else
            {
                SetVideoSize(originalOffsetMin, originalOffsetMax);
                // Called while the flag is still true so that the slide runs; passing true leaves
                // the time labels and nav bar active after leaving full screen.
                SlideNavBarOut(true);
                OnFullScreen(false);
                videoFullScreen = false;
                VideoFullScreenBackground.color = new Color32(0, 0, 0, 0);
                shadow.color = new Color32(0, 0, 0, 0);
            }
        }

        private void SetVideoSize(Vector2 offsetMin, Vector2 offsetMax)
        {
            // A size change started mid-transition stops the previous coroutine and tweens first,
            // so the new transition starts from the current offsets instead of fighting the old
            // tweens.
            if (fullScreenCoroutine != null)
            {
                StopCoroutine(fullScreenCoroutine);
                maxTween.Kill();
                minTween.Kill();
            }

            fullScreenCoroutine = StartCoroutine(FullScreenTransition(offsetMin, offsetMax));
        }

        private IEnumerator FullScreenTransition(Vector2 offsetMin, Vector2 offsetMax)
        {
            currentOffsetMax = videoDisplayRoot.offsetMax;
            currentOffsetMin = videoDisplayRoot.offsetMin;
            // The tweens animate plain fields over 0.3 s on unscaled time, and the loop copies
            // them onto the RectTransform each frame until the max tween finishes.
            maxTween = DOTween.To(() => currentOffsetMax, x => currentOffsetMax = x, offsetMax, 0.3f).SetUpdate(true);
            minTween = DOTween.To(() => currentOffsetMin, x => currentOffsetMin = x, offsetMin, 0.3f).SetUpdate(true);

            while (!maxTween.IsComplete())
            {
                videoDisplayRoot.offsetMax = currentOffsetMax;
                videoDisplayRoot.offsetMin = currentOffsetMin;
                yield return null;
            }
        }

        public void SlideNavBarIn(bool showNavBar = false)
        {
            if(videoFullScreen)
            {
                // Both slides also use unscaled time; showNavBar decides whether the nav bar and
                // time labels end up active.
                bottomNavTransform.DOAnchorPos(bottomNavOnScreenPosition, 0.3f).SetUpdate(true).SetEase(Ease.Linear);
                subtitlePanelRect.DOAnchorPos(subtitlePanelBottomNavVisiblePosition, 0.3f).SetUpdate(true).SetEase(Ease.Linear);
                m_TotalTime.gameObject.SetActive(showNavBar);
                m_CurrentTime.gameObject.SetActive(showNavBar);
                bottomNav.gameObject.SetActive(showNavBar);
            }
        }

        public void ShowVolumeSlider()
        {
            _volumeSlider.gameObject.SetActive(true);
        }

        public void HideVolumeSlider()
        {
            _volumeSlider.gameObject.SetActive(false);
        }

        public void SlideNavBarOut(bool showNavBar = false)
        {
            if (videoFullScreen)
            {
                // Acts only in full screen; outside it the nav bar stays where it is.
                bottomNavTransform.DOAnchorPos(bottomNavOffScreenPosition, 0.3f).SetUpdate(true).SetEase(Ease.Linear);
                subtitlePanelRect.DOAnchorPos(subtitlePanelBottomNavNotVisiblePosition, 0.3f).SetUpdate(true).SetEase(Ease.Linear);
                m_TotalTime.gameObject.SetActive(showNavBar);
                m_CurrentTime.gameObject.SetActive(showNavBar);
                SetBottomNavVisible(showNavBar);
            }
        }

        public void SetBottomNavVisible(bool visible)
        {
            bottomNav.gameObject.SetActive(visible);
        }

        void OnDestroy()
        {
            // The global singleton may already be gone during teardown, hence the check before
            // unsubscribing.
            if(Singleton<GlobalButtonSet>.Instance != null)
            {
                Singleton<GlobalButtonSet>.Instance.OnGameVolumeChanged -= UpdateVolume;
            }
            // Frees the copy made in Start.
            m_VideoPlayer.targetTexture.Release();
        }
    }
}
