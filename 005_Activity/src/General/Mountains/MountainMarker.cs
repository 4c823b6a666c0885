/*
 * UI marker for a base camp, camp or summit on the mountain path, showing an icon with a localized
 * title and detail line and fading its CanvasGroup in and out. Visibility uses two flags:
 * MakeVisible, requested by hover or by a tap on iOS, and _visible, the state last applied. Update
 * syncs the two every frame, but only for Camp markers. The next marker is forced visible and
 * ignores hover until ReportCampReached's celebration ends. Title and detail text come from
 * localization terms whose parameters are filled by the setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using General.Utilities;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace General.Mountains
{
    public class MountainMarker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Button _markerButton;
        [SerializeField] private Image _icon;
        [SerializeField] private Localize _titleLocalize;
        [SerializeField] private Localize _detailLocalize;

        [SerializeField] private AudioSource _audioSource;
        
        
        [Header("Icons")]
        [SerializeField] private Sprite _baseCampIcon;
        [SerializeField] private Sprite _campIcon;
        [SerializeField] private Sprite _summitIcon;
        
        [Header("Fills")]
        [SerializeField] private Image _markerFill;
        [SerializeField] private Image _markerBorder;
        [SerializeField] private Image _contentFill;
        [SerializeField] private Image _contentBorder;
        [SerializeField] private List<ParticleSystem> _celebrationParticles = new List<ParticleSystem>();

        /// <summary>
        /// Fade time in seconds used when hover changes the visibility.
        /// </summary>
        private const float DisappearTime = 0.3f;
        /// <summary>
        /// Font sizes for the detail text, larger for the minutes-away line than for a date.
        /// </summary>
        private const int MinAwaySize = 15;
        private const int DateSize = 12;

        private bool _visible; // Visibility state managed by the game logic
        /// <summary>
        /// Makes the celebration play at most once per marker.
        /// </summary>
        private bool _reached;

        public PathMarker Marker { get; private set; } = new();
        public bool IsNextMarker { get; private set; }
        private const string BaseCampKey = "Mountain/UI/BaseCamp";
        private const string CampKey = "Mountain/UI/Camp";
        private const string SummitCampKey = "Mountain/UI/Summit";
        private const string MinAwayKey = "Mountain/UI/MinAway";
        private const string StartedClimbingKey = "Mountain/UI/StartedClimbing";
        private const string ReachedKey = "Mountain/UI/Reached";
        
        public const string DateParam = "DATE";
        public const string MinAwayParam = "MIN";
        public const string AltitureParam = "ALT";
        public const string CampNumParam = "CAMP_NUM";

        public bool MakeVisible { get; set; } // Request for visibility set by user input
        private MarkerType _type;

        void Awake()
        {
            _markerButton.onClick.AddListener(OnButtonPressed);
        }

        /// <summary>
        /// Only Camp markers react to hover here. Base camp and summit markers keep whatever
        /// SetVisible last applied.
        /// </summary>
        private void Update()
        {
            if (_type != MarkerType.Camp) return;
            
            UpdateVisibility();
        }

        /// <summary>
        /// The stored type decides whether Update manages visibility.
        /// </summary>
        public void SetTitleContent(MarkerType type)
        {
            _icon.sprite = GetIconForType(type);
            _titleLocalize.Term = GetTitleForType(type);
            _type = type;
        }

        public void SetCamp(int campNum, PathMarker marker)
        {
            // Invariant culture keeps the number's digits independent of the user's locale.
            _titleLocalize.GetComponent<LocalizationParamsManager>().SetParameterValue(CampNumParam, campNum.ToString(CultureInfo.InvariantCulture));
            Marker = marker;
        }

        public void SetAltitude(int altitude)
        {
            _titleLocalize.GetComponent<LocalizationParamsManager>().SetParameterValue(AltitureParam, altitude.ToString(CultureInfo.InvariantCulture));
        }
        
        public void SetStartDate(DateTime startDate)
        {
            _detailLocalize.Term = StartedClimbingKey;
            SetDate(startDate);
        }
        
        public void SetDateReached(DateTime endDate)
        {
            _detailLocalize.Term = ReachedKey;
            SetDate(endDate);
        }

        /// <summary>
        /// ToShortDateString uses the current culture's date format. The detail text is shrunk to
        /// DateSize.
        /// </summary>
        private void SetDate(DateTime date)
        {
            var paramManager = _detailLocalize.GetComponent<LocalizationParamsManager>();
            paramManager.SetParameterValue(DateParam, date.ToShortDateString());
            paramManager.GetComponent<TMP_Text>().fontSize = DateSize;
        }
        
        /// <summary>
        /// Switches the detail term and enlarges the text to MinAwaySize.
        /// </summary>
        public void SetMinAway(int minAway)
        {
            _detailLocalize.Term = MinAwayKey;
            var paramManager = _detailLocalize.GetComponent<LocalizationParamsManager>();
            paramManager.SetParameterValue(MinAwayParam, minAway.ToString(CultureInfo.InvariantCulture));
            paramManager.GetComponent<TMP_Text>().fontSize = MinAwaySize;
        }

        public void SetColors(Color mainColor, Color borderColor)
        {
            _markerFill.color = mainColor;
            _markerBorder.color = borderColor;
            _contentFill.color = mainColor;
            _contentBorder.color = borderColor;
        }

        /// <summary>
        /// Any value outside the three enum cases throws ArgumentOutOfRangeException, as does
        /// GetTitleForType.
        /// </summary>
        Sprite GetIconForType(MarkerType type)
        {
            return type switch
            {
                MarkerType.BaseCamp => _baseCampIcon,
                MarkerType.Camp => _campIcon,
                MarkerType.Summit => _summitIcon,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        string GetTitleForType(MarkerType type)
        {
            return type switch
            {
                MarkerType.BaseCamp => BaseCampKey,
                MarkerType.Camp => CampKey,
                MarkerType.Summit => SummitCampKey,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// When isNext is false, only the flag changes and the current fade is left as is. When
        /// true, both flags are set to true, so UpdateVisibility later sees no change and does not
        /// fade the marker out.
        /// </summary>
        public void SetIsNextMarker(bool isNext)
        {
            IsNextMarker = isNext;
            if (!IsNextMarker) return;
            // This is required to prevent the marker visibility from being unset. Next marker is only set once after the mountain is re-spawned
            // (currently, when the climber slider is
            // closed).
            SetVisible(true, 0);
            _visible = true;
            MakeVisible = true;
        }


        /// <summary>
        /// DOTween fade of the whole group. SetUpdate(true) runs it on unscaled time, so it still
        /// plays while Time.timeScale is zero. The delay is in seconds.
        /// </summary>
        public void SetVisible(bool visible, float fadeTime = 0, float delay = 0)
        {
            _canvasGroup.DOFade(visible ? 1 : 0, fadeTime).SetUpdate(true).SetDelay(delay);
        }

        /// <summary>
        /// Starts a fade only when the requested state differs from the applied one, so calling it
        /// every frame begins at most one tween per change.
        /// </summary>
        public void UpdateVisibility()
        {
            if (IsNextMarker)
            {
                return;
            }
            
            if (_visible != MakeVisible)
            {
                _visible = MakeVisible;
                SetVisible(_visible, DisappearTime, 0);
            }
        }

        public void ReportCampReached()
        {
            if (_reached)
            {
                return;
            }
            
            _reached = true;
            StartCoroutine(CampCompletedCoroutine());
        }

        /// <summary>
        /// The wait uses real time, ignoring time scale. After 3 seconds the marker stops being
        /// next and requests hiding, so the next Update fades out a Camp marker over DisappearTime.
        /// </summary>
        private IEnumerator CampCompletedCoroutine()
        {
            _audioSource.Play();
            foreach (var particle in _celebrationParticles)
            {
                particle.Play();
            }
            yield return new WaitForSecondsRealtime(3);
            IsNextMarker = false;
            MakeVisible = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hacks to ignore iOS as PointerEnter and PointerExit appear to mess up the click events.
            if (Platform.Is_iOS)
            {
                return;
            }
            
            // Looks for a Button on this object, not _markerButton, so a non-interactable button
            // there blocks the hover.
            var button = GetComponent<Button>();
            if (button != null && !button.interactable)
            {
                return;
            }

            MakeVisible = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Platform.Is_iOS)
            {
                return;
            }
            
            MakeVisible = false;
        }
        
        /// <summary>
        /// On iOS a tap replaces hover. SetAllCampsInvisible is called on the MountainPathUI found
        /// in the parents, and then this marker is requested visible.
        /// </summary>
        private void OnButtonPressed()
        {
            // Hacks to ignore iOS as PointerEnter and PointerExit appear to mess up the click events.
            if (!Platform.Is_iOS)
            {
                return;
            }
            
            GetComponentInParent<MountainPathUI>().SetAllCampsInvisible();
            MakeVisible = true;
        }

        public enum MarkerType
        {
            BaseCamp,
            Camp,
            Summit
        }
    }
}
