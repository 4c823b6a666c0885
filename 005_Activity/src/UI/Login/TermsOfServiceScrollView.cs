/*
 * Drives the terms scroll view from one static roster of sections, used both for the screen and
 * for the AI. Start instantiates one TermsOfServiceBody per section from a template, then destroys
 * the template. The static helpers give the AI a section index and find a section by id. Scroll
 * and ScrollToSection turn AI requests into normalized scroll positions. Each frame, Update
 * refreshes the click-here hint and the checkbox outline and applies keyboard scrolling.
 */
using General;
using General.Attributes;
using General.Debugging;
using General.Extensions;

using I2.Loc;

using System.Text;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Login
{
    public class TermsOfServiceScrollView : ValvotixMonoBehaviour
    {
        // The section roster. Sections without plain-language wording carry no right-hand term.
        public static readonly TermsSection[] Sections = new[]
        {
            Section("0_0_Description"),
            Section("0_0_Acceptance"),
            Section("1_1"),
            Section("1_2"),
            Section("1_3"),
            Section("1_4"),
            Section("1_5"),
            Section("1_6"),
            Section("1_7"),
            Section("1_7_AI"),
            Section("2"),
            Section("3_1", hasPlainLanguage: false),
            Section("3_2", hasPlainLanguage: false),
            Section("4_1"),
            Section("4_2"),
            Section("5"),
            Section("6"),
            Section("7", hasPlainLanguage: false),
        };

        // A legal section: its id, title term, legal text term and plain-language summary term.
        public readonly struct TermsSection
        {
            /// <summary>
            /// Matched without regard to case by FindSection and ScrollToSection.
            /// </summary>
            public readonly string Id;
            public readonly string TitleTerm;
            public readonly string LeftTerm;
            /// <summary>
            /// Empty for sections built with hasPlainLanguage false.
            /// </summary>
            public readonly string RightTerm;

            public TermsSection(string id, string titleTerm, string leftTerm, string rightTerm)
            {
                Id = id;
                TitleTerm = titleTerm;
                LeftTerm = leftTerm;
                RightTerm = rightTerm;
            }

            public bool HasPlainLanguage => !string.IsNullOrEmpty(RightTerm);
        }

        /// <summary>
        /// Example: id "1_2" yields "Login/TOS/Body/Body_1_2_Title", "..._1_2_Left" and
        /// "..._1_2_Right".
        /// </summary>
        private const string TermPrefix = "Login/TOS/Body/Body_";

        // Section builder: ID, title term, legal text term, plain-language term.
        private static TermsSection Section(string id, bool hasPlainLanguage = true)
        {
            return new TermsSection(
                id,
                TermPrefix + id + "_Title",
                TermPrefix + id + "_Left",
                hasPlainLanguage ? TermPrefix + id + "_Right" : string.Empty);
        }

        // The section menu the AI is given, "id: heading" per section. Built per call: the headings are
        // live terms.
        public static string BuildSectionIndexForAI()
        {
            // The output looks like the fixed lead-in followed by "0_0_Description: <heading>;
            // 0_0_Acceptance: <heading>; ... 7: <heading> (legal text only ...)". It follows
            // roster order, with "; " only between entries.
            StringBuilder index = new StringBuilder();

            index.Append("Sections, as \"id: heading\" - pass the id to read_terms_section or scroll_terms: ");
            for (int i = 0; i < Sections.Length; i++)
            {
                if (i > 0)
                {
                    index.Append("; ");
                }

                index.Append(Sections[i].Id).Append(": ").Append(Sections[i].TitleTerm.GetLocalizedText());

                if (!Sections[i].HasPlainLanguage)
                {
                    index.Append(" (legal text only - no plain-language wording to read)");
                }
            }

            return index.ToString();
        }

        // The section for an AI action's id. Exact ids only, with surrounding whitespace trimmed.
        public static TermsSection? FindSection(string id)
        {
            // Null, empty or whitespace-only ids return null without a search.
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            string target = id.Trim();
            foreach (TermsSection section in Sections)
            {
                // Full-id equality, so "1_7" finds 1_7 and never 1_7_AI. The first match in roster
                // order wins.
                if (string.Equals(section.Id, target, System.StringComparison.OrdinalIgnoreCase))
                {
                    return section;
                }
            }

            return null;
        }

        // verticalNormalizedPosition 1 is the top of the scroll content.
        public void ScrollToSection(string id)
        {
            // Positions follow roster index. With 18 sections, index 0 maps to 1, index 9 (1_7_AI)
            // to 1 - 9/17 ≈ 0.47, and index 17 to 0.
            for (int i = 0; i < Sections.Length; i++)
            {
                // The id is compared as given, not trimmed. An id that matches nothing leaves the
                // scroll position unchanged.
                if (string.Equals(Sections[i].Id, id, System.StringComparison.OrdinalIgnoreCase))
                {
                    _scrollRect.verticalNormalizedPosition = Sections.Length <= 1
                        ? 1f
                        : 1f - ((float)i / (Sections.Length - 1));
                    return;
                }
            }
        }

        // Navigation actions: top, bottom, up, down, or a section id.
        public void Scroll(string target)
        {
            // null becomes the empty string, which falls to the default case.
            string request = (target ?? string.Empty).Trim().ToLowerInvariant();
            switch (request)
            {
                case "top":
                    _scrollRect.verticalNormalizedPosition = 1f;
                    return;
                case "bottom":
                    _scrollRect.verticalNormalizedPosition = 0f;
                    return;
                case "up":
                    // Steps are a quarter of the range, clamped. Example: 0.9 + 0.25 is clamped to
                    // 1.
                    _scrollRect.verticalNormalizedPosition = Mathf.Min(1f, _scrollRect.verticalNormalizedPosition + 0.25f);
                    return;
                case "down":
                    _scrollRect.verticalNormalizedPosition = Mathf.Max(0f, _scrollRect.verticalNormalizedPosition - 0.25f);
                    return;
                default:
                    // The original, untrimmed target is passed on as a section id.
                    ScrollToSection(target);
                    break;
            }
        }

        public bool IsAcceptCheckboxClicked => _acceptCheckbox.isOn;
        public Toggle AcceptCheckbox => _acceptCheckbox;
        public ScrollRect ScrollRect => _scrollRect;

        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private VerticalLayoutGroup _bodyArea;

        [SerializeField]
        private TermsOfServiceBody _bodyTemplate;

        [SerializeField]
        private Toggle _acceptCheckbox;

        [SerializeField]
        private Image _acceptCheckboxOutline;

        [SerializeField]
        private Image _clickHereInstruction;

        [SerializeField]
        private Button _privacyPolicyButton;

        /// <summary>
        /// The listeners are attached before the roster is populated.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Add listeners
            _privacyPolicyButton.onClick.AddListener(
                () => 
                { 
                    Application.OpenURL(DebugUtils.PrivacyPolicyUrl); 
                }
            );

            _acceptCheckbox.onValueChanged.AddListener(
                (_) =>
                {
                    // Any change, tick or untick, jumps the view to the bottom.
                    _scrollRect.verticalNormalizedPosition = 0f;
                }
            );
            // Setting isOn sends onValueChanged when the value changes, so a toggle that starts
            // ticked also triggers the jump above.
            _acceptCheckbox.isOn = false;

            // Populate terms
            foreach (var section in Sections)
            {
                // Rows are created in roster order under _bodyArea, with each section's terms
                // passed as title, legal text and plain-language text.
                CreateBody(section.TitleTerm, section.LeftTerm, section.RightTerm);
            }
            // The template is removed after cloning so it does not remain as an extra row.
            DestroyBodyTemplate();
        }

        private void Update()
        {
            bool isClicked = IsAcceptCheckboxClicked;

            _clickHereInstruction.gameObject.SetActive(!isClicked);
            UpdateCheckboxOutlineColor();

            HandleScrollKeys();
        }

        /// <summary>
        /// Only one key per frame is handled, checked in this order: End, Home, PageDown, PageUp,
        /// then held arrows.
        /// </summary>
        private void HandleScrollKeys()
        {
            // End key
            if (Input.GetKeyDown(KeyCode.End))
            {
                _scrollRect.verticalNormalizedPosition = 0f;
                return;
            }

            // Home key.
            if (Input.GetKeyDown(KeyCode.Home))
            {
                _scrollRect.verticalNormalizedPosition = 1f;
                return;
            }

            // Page down (steps)
            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                _scrollRect.verticalNormalizedPosition = Mathf.Max(0f, _scrollRect.verticalNormalizedPosition - 0.25f);
                return;
            }

            // Page up (steps)
            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                _scrollRect.verticalNormalizedPosition = Mathf.Min(1f, _scrollRect.verticalNormalizedPosition + 0.25f);
                return;
            }

            // Continuous scrolling (speed scales with dt)
            if (Input.GetKey(KeyCode.DownArrow))
            {
                // 0.5 per second on unscaled time, so it still moves while timeScale is 0. At 60
                // fps that is about 0.0083 per frame, top to bottom in 2 seconds.
                _scrollRect.verticalNormalizedPosition = Mathf.Max(0f, _scrollRect.verticalNormalizedPosition - (0.5f * Time.unscaledDeltaTime));
            }
            else if (Input.GetKey(KeyCode.UpArrow))
            {
                _scrollRect.verticalNormalizedPosition = Mathf.Min(1f, _scrollRect.verticalNormalizedPosition + (0.5f * Time.unscaledDeltaTime));
            }
        }

        /// <summary>
        /// Re-parsed every frame; one colour marks the ticked state and the other the unticked
        /// state.
        /// </summary>
        private void UpdateCheckboxOutlineColor()
        {
            if (IsAcceptCheckboxClicked)
            {
                ColorUtility.TryParseHtmlString("#41B82E", out var toggleOnColor);
                _acceptCheckboxOutline.color = toggleOnColor;
            }
            else
            {
                ColorUtility.TryParseHtmlString("#9CA8E1", out var inactiveToggleColor);
                _acceptCheckboxOutline.color = inactiveToggleColor;
            }
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        private void CreateBody(string leftTitleTerm, string leftBodyTerm, string rightBodyTerm)
        {
            TermsOfServiceBody bodyObject = Instantiate(_bodyTemplate, _bodyArea.transform);
            bodyObject.SetLeftBodyTerm(leftBodyTerm);
            bodyObject.SetLeftTitleTerm(leftTitleTerm);

            bodyObject.SetRightBodyTerm(rightBodyTerm);
            // Every row gets the fixed right-hand label first, and it is cleared below when the
            // section has no plain-language body.
            bodyObject.SetRightTitleTerm("Login/TOS/ToS_BasicallyTitle");
            if (string.IsNullOrEmpty(rightBodyTerm))
            {
                bodyObject.SetRightTitleTerm(string.Empty); // A section without plain-language content draws no label.
            }
        }

        private void DestroyBodyTemplate()
        {
            // Unity removes the object at the end of the frame, after the rows have already been
            // cloned from it.
            Destroy(_bodyTemplate.gameObject);
        }
    }
}
