/*
 * Asks for first and last name, how the user heard of the app and an optional promo code during
 * onboarding. Show pre-fills names from the login info and locks those fields. The content then
 * fades and slides in and plays a narration clip before Continue becomes usable. Continue checks
 * both names locally and sends all four values to the portal. A successful reply updates the login
 * info and user settings, animates the prompt out and raises OnSetNameComplete. The Continue
 * button's interactable flag gates both clicks and the Enter key while an animation or request is
 * in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AIAgent;
using Branding;
using General;
using General.Debugging;
using General.Extensions;
using General.JaltadorAnalytics;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using UI.Form;
using UI.General;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using Globals = General.Globals;

namespace UI.Login
{
    public class NameRequestPrompt : ValvotixMonoBehaviour
    {
        private const string FieldRequiredKey = "Login/Warnings/FieldRequired";
        private const string NoInternetErrorKey = "Login/Warnings/NoInternetError";
        private const string MaintenanceKey = "Login/Warnings/Maintenance";
        private const string NameRequestAudioKey = "Audio/Onboarding/NameRequestAiOff";

        // Animation
        [Header("Animation")]
        [SerializeField] private float _fadeDuration = 0.3f;
        /// <summary>
        /// Horizontal offset in UI units. Content enters from this far right and leaves this far
        /// left of its resting position.
        /// </summary>
        [SerializeField] private float _slideDistance = 60f;
        [SerializeField] private CanvasGroup _contentCanvasGroup;
        [SerializeField] private RectTransform _contentRect;

        // Audio
        [Header("Audio")]
        [SerializeField] private AudioSource _audioSource;

        [Header("Form Fields")]
        [SerializeField] private TextFormField _firstNameField;
        [SerializeField] private TextFormField _lastNameField;
        [SerializeField] private TextFormField _howHeardField;
        [SerializeField] private TextFormField _promoCodeField;
        [SerializeField] private Button _continueButton;
        [SerializeField] private GameObject _errorWrapper;
        [SerializeField] private TMPro.TextMeshProUGUI _errorText;
        
        [SerializeField] private NavCycleController _navCycle;
        [SerializeField] private Modal _promoSuccessModal;
        
        /// <summary>
        /// Holds only first name, last name and how-heard. The promo code field is not watched for
        /// changes, and ClearValidators does not hide its validator.
        /// </summary>
        private List<TextFormField> _allFields;
        
        private LoginInfo _info;
        private Vector2 _contentStartPos;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<LoginInfo> OnSetNameComplete = _ => { };
        public event Action<bool> OnLoading;

        protected override void Awake()
        {
            base.Awake();

            // The resting position is captured before any animation shifts the content; both
            // animations return to it.
            _contentStartPos = _contentRect.anchoredPosition;

            _continueButton.onClick.AddListener(OnContinueClick);

            _allFields = new List<TextFormField> { _firstNameField, _lastNameField, _howHeardField };
            foreach (var field in _allFields)
            {
                field.OnValueChanged += OnFormChanged;
            }

            // The promo code field appears only when in-app purchases are supported, and the
            // how-heard field only for the default brand.
            _promoCodeField.gameObject.SetActive(DebugUtils.IAPSupported);
            _howHeardField.gameObject.SetActive(DebugUtils.Brand == Brand.Default);

            _firstNameField.MarkRequiredWhileEmpty(true);
            _lastNameField.MarkRequiredWhileEmpty(true);
        }

        protected override void Start()
        {
            base.Start();

            ClearValidators();
        }

        private void OnEnable()
        {
            // Lists every field in tab order. Hidden fields stay in the list because the nav
            // controller skips inactive items when cycling.
            _navCycle.SetNavCycleItems(new List<Selectable>
            {
                _firstNameField.Input,
                _lastNameField.Input,
                _howHeardField.Input,
                _promoCodeField.Input,
                _continueButton
            });

            if (ApplicationValvotix.IsLaptop)
            {
                _firstNameField.Select();
            }
        }

        private void OnDisable()
        {
            // Stops narration whenever the prompt is disabled, including mid-clip.
            _audioSource.Stop();
        }

        private void Update()
        {
            CheckForEnterKey();
        }

        private void CheckForEnterKey()
        {
            // Enter acts only when Continue is interactable, so it is ignored during animations
            // and while a request is pending.
            if (InputHelper.IsEnterPressed() && _continueButton.interactable)
            {
                _continueButton.onClick.Invoke();
            }
        }

        public bool IsVisible() => gameObject.activeInHierarchy;

        public void Show(LoginInfo info)
        {
            _info = info;

            // If existing names provided (from WCFSSOLoginRequest) fill fields and disable edit.
            bool hasFirst = !string.IsNullOrEmpty(info.FirstName);
            if (hasFirst) _firstNameField.Value = info.FirstName;
            _firstNameField.Interactable = !hasFirst;

            bool hasLast = !string.IsNullOrEmpty(info.LastName);
            if (hasLast) _lastNameField.Value = info.LastName;
            _lastNameField.Interactable = !hasLast;

            gameObject.SetActive(true);

            OnboardingFunnel.Shown(OnboardingStep.Name);
            // The object is activated first because coroutines cannot start on an inactive object.
            StartCoroutine(AnimateIn());
        }

        private void Hide(Action onComplete = null)
        {
            StartCoroutine(AnimateOut(onComplete));
        }

        private IEnumerator AnimateIn()
        {
            // Continue stays disabled until the animation ends. With a zero or negative duration
            // the loop is skipped and the final values apply at once.
            _continueButton.interactable = false;
            _contentCanvasGroup.alpha = 0f;
            _contentRect.anchoredPosition = _contentStartPos + Vector2.right * _slideDistance;

            float elapsed = 0f;
            while (elapsed < _fadeDuration)
            {
                elapsed += Time.deltaTime;
                // SmoothStep eases the ratio and clamps it to 0..1. With duration 0.3 at elapsed
                // 0.15 the ratio is 0.5, so alpha is 0.5 and content is halfway to rest.
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _fadeDuration);
                _contentCanvasGroup.alpha = Mathf.Lerp(0f, 1f, t);
                _contentRect.anchoredPosition = Vector2.Lerp(_contentStartPos + Vector2.right * _slideDistance, _contentStartPos, t);
                yield return null;
            }

            _contentCanvasGroup.alpha = 1f;
            _contentRect.anchoredPosition = _contentStartPos;
            PlayNarratorClip();
            _continueButton.interactable = true;
        }

        private IEnumerator AnimateOut(Action onComplete = null)
        {
            _continueButton.interactable = false;
            _audioSource.Stop();

            Vector2 slideTarget = _contentStartPos + Vector2.left * _slideDistance;
            float elapsed = 0f;
            while (elapsed < _fadeDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, elapsed / _fadeDuration);
                _contentCanvasGroup.alpha = Mathf.Lerp(1f, 0f, t);
                _contentRect.anchoredPosition = Vector2.Lerp(_contentStartPos, slideTarget, t);
                yield return null;
            }

            _contentCanvasGroup.alpha = 0f;
            // No yield follows the deactivation, so the reset and onComplete still run in this
            // same step.
            gameObject.SetActive(false);
            _contentRect.anchoredPosition = _contentStartPos;
            // Alpha goes back to 1 at rest; the next AnimateIn sets it to 0 before fading.
            _contentCanvasGroup.alpha = 1f;
            onComplete?.Invoke();
        }

        private void OnContinueClick()
        {
            ClearValidators();

            // Nothing is sent when a required name is missing; the field validators show why.
            if (!PerformLocalValidation()) return;

            OnLoading(true);
            Globals.Singleton<WCF.PortalService>.Instance.SetName(
                    _firstNameField.Value,
                    _lastNameField.Value,
                    _howHeardField.Value,
                    _promoCodeField.Value,
                    OnPortalServiceSetNameComplete);
            // Stays disabled until the portal replies; each failure branch re-enables it.
            _continueButton.interactable = false;
        }

        private bool PerformLocalValidation()
        {
            string firstName = _firstNameField.Value;
            string lastName = _lastNameField.Value;

            var valid = true;
            // Both names are checked separately, so missing messages appear on both fields at
            // once. A name of only spaces passes, since only null or empty fails.
            if (string.IsNullOrEmpty(firstName))
            {
                _firstNameField.ShowValidator(FieldRequiredKey.GetLocalizedText());
                valid = false;
            }
            if (string.IsNullOrEmpty(lastName))
            {
                _lastNameField.ShowValidator(FieldRequiredKey.GetLocalizedText());
                valid = false;
            }

            return valid;
        }

        private void OnPortalServiceSetNameComplete(WCF.Status status, WCFSetNameResponse response)
        {
            OnLoading(false);

            // Maintenance is checked before the status, so it takes precedence over every status
            // branch.
            if (response.IsMaintenance())
            {
                ShowMaintenanceMessage();
                _continueButton.interactable = true;
                return;
            }

            switch (status)
            {
                case WCF.Status.Success:
                    // The returned user replaces the one in the stored login response; the same
                    // info object is later passed to OnSetNameComplete.
                    _info.LoginResponse.User = response.User;

                    // Validate must complete registration.
                    if (!_info.LoginResponse.User.IsRegistrationComplete)
                    {
                        Debug.LogWarning($"Failed to complete registration? Overriding for {_info.LoginResponse.User.Email} | {response.User.IsRegistrationComplete}");
                        _info.LoginResponse.User.IsRegistrationComplete = true;
                    }

                    if (response.PromoCodeErrorMessages?.Length > 0)
                    {
                        Debug.Log($"Promo code errors: {string.Join(",", response.PromoCodeErrorMessages)}");
                    }

                    // Names and discount code are copied to both the logged-in and the playing
                    // user so both records agree.
                    var user = new global::General.Configuration.User(_info.LoginResponse.User);
                    Global.UserSettings.LoggedInUser.FirstName = user.FirstName;
                    Global.UserSettings.LoggedInUser.LastName = user.LastName;
                    Global.UserSettings.LoggedInUser.AppliedDiscountCode = user.AppliedDiscountCode;
                    Global.UserSettings.PlayingUser.FirstName = user.FirstName;
                    Global.UserSettings.PlayingUser.LastName = user.LastName;
                    Global.UserSettings.PlayingUser.AppliedDiscountCode = user.AppliedDiscountCode;

                    OnboardingFunnel.Passed(OnboardingStep.Name, OnboardingOutcome.Completed);
                    // Continue stays disabled on success. The promo modal opens only if a code was
                    // typed, and the completion event fires after the prompt has hidden.
                    Hide(() =>
                    {
                        if (!string.IsNullOrEmpty(_promoCodeField.Value))
                        {
                            _promoSuccessModal.Open();
                        }

                        OnSetNameComplete(_info);
                    });
                    break;
                case WCF.Status.Failure:
                    // A failure without a response is treated as a connection problem; with a
                    // response each field shows its own server errors.
                    if (response == null)
                    {
                        ShowConnectionError();
                        _continueButton.interactable = true;
                    }
                    else
                    {
                        _firstNameField.ShowValidationErrors(response.FirstNameErrors, response.FirstNameErrorMessages);
                        _lastNameField.ShowValidationErrors(response.LastNameErrors, response.LastNameErrorMessages);
                        _howHeardField.ShowValidationErrors(response.ReferralSourceErrors, response.ReferralSourceErrorMessages);
                        _promoCodeField.ShowValidationErrors(response.PromoCodeErrors, response.PromoCodeErrorMessages);
                        _continueButton.interactable = true;
                    }
                    break;
                case WCF.Status.TransientFailure:
                    ShowConnectionError();
                    _continueButton.interactable = true;
                    break;
                default:
                    // Statuses other than the three handled ones throw.
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
        
        private void ShowConnectionError()
        {
            _errorText.text = NoInternetErrorKey.GetLocalizedText();
            _errorWrapper.gameObject.SetActive(true);
        }

        private void ShowMaintenanceMessage()
        {
            _errorText.text = MaintenanceKey.GetLocalizedText();
            _errorWrapper.gameObject.SetActive(true);
        }

        private void ClearValidators()
        {
            foreach (var field in _allFields)
            {
                field.HideValidator();
            }

            // Also hides the shared banner used by the connection and maintenance messages.
            _errorWrapper.SetActive(false);
        }

        private void OnFormChanged()
        {
            // Any edit in a watched field clears all messages, including the banner.
            ClearValidators();
        }

        private void PlayNarratorClip()
        {
            AudioClip clip = NarratorAudio.GetClip(NameRequestAudioKey);
            // If no narration clip is found, nothing plays and Continue is still enabled by
            // AnimateIn.
            if (clip == null)
            {
                return;
            }

            // Stops the current playback before swapping clips so the new clip starts cleanly from
            // the beginning.
            _audioSource.Stop();
            _audioSource.clip = clip;
            _audioSource.Play();
        }
    }
}
