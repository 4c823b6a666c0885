/*
 * Debug row for one badge category that adds play time without waiting for real play. The add
 * button files five minutes on a day picked from the shared debug span into the debug play
 * history. When that day falls in the current month, it also reports the time to BadgeManager and
 * saves the user data. The span buttons set a static span, and every row listens for its change
 * event so the selected span stays tinted. SetCategory must be called before the add button does
 * anything.
 */
using General.PlayHistory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace General.Badges
{
    /// <summary>
    /// The buttons that let us test the badges without waiting a month. Each row of this is
    /// given the category it belongs to.
    /// </summary>
    public class BadgeDebugControls : MonoBehaviour
    {
        private const int StepMinutes = 5;

        private const float Highlighted = 0.96f;
        private const float Pressed = 0.78f;

        private static readonly Color SpanOn = new Color(0.35f, 0.75f, 1f);
        private static readonly Color SpanOff = Color.white;

        [Tooltip("Adds this panel's own category. Named from the category the row is standing on " +
                 "rather than authored, so it cannot end up offering the wrong one.")]
        [SerializeField] private Button _addTime;

        [Tooltip("The span every debug press on the home screen draws its day from. Filled from " +
                 "the children by name - SpanToday, SpanWeek, SpanMonth and SpanYear.")]
        [SerializeField] private Button _spanToday;
        [SerializeField] private Button _spanWeek;
        [SerializeField] private Button _spanMonth;
        [SerializeField] private Button _spanYear;

        [SerializeField] private Button _resetMonth;

        private BadgeCategory _category;

        private void Awake()
        {
            // Listeners are wired once here. The span is static and shared, so ShowSpan runs
            // straight away to tint the span that is already chosen.
            _addTime.onClick.AddListener(Add);
            _resetMonth.onClick.AddListener(ResetMonth);

            Listen(_spanToday, DebugPlaySpan.Today);
            Listen(_spanWeek, DebugPlaySpan.Week);
            Listen(_spanMonth, DebugPlaySpan.Month);
            Listen(_spanYear, DebugPlaySpan.Year);

            DebugPlayDay.SpanChanged += ShowSpan;
            ShowSpan();
        }

        private void OnDestroy()
        {
            // Unhooks from the static event so a destroyed row is not asked to retint its buttons.
            DebugPlayDay.SpanChanged -= ShowSpan;
        }

        /// <summary>
        /// Which category this row is standing on. It is handed to the row rather than written
        /// into it, and names the add button after it.
        /// </summary>
        public void SetCategory(BadgeCategory category)
        {
            _category = category;
            NameAddButton();
        }

        private void Listen(Button button, DebugPlaySpan span)
        {
            // Setting the span raises SpanChanged, which retints every live row, not only this
            // one.
            button.onClick.AddListener(() => DebugPlayDay.Span = span);
        }

        private void Add()
        {
            // A row still on None would file time under no category, so the press is only logged.
            if (_category == BadgeCategory.None)
            {
                Debug.LogWarning("This debug row has not been told which category it is on, so " +
                                 "there is nothing for it to add to.", this);

                return;
            }

            // The day comes from the span chosen on the span buttons.
            System.DateTime day = DebugPlayDay.Pick();
            System.TimeSpan time = System.TimeSpan.FromMinutes(StepMinutes);

            DebugPlayHistory.AddCategoryTime(day, time, _category);

            // Only time on a day in the current month is posted to the badges.
            if (!IsThisMonth(day))
            {
                return;
            }

            //The same report the activity's own timer makes while somebody plays it.
            BadgeManager.Instance.ReportTimeEarned(new BadgeProgress
            {
                Category = _category,
                TimeEarned = time,
            });

            // Saved straight away so the debug time survives a restart like real progress.
            Persist();
        }

        private static void Persist()
        {
            GlobalBehaviours.Global.SyncedUserSaveData.SaveUserSaveData();
        }

        /// <summary>
        /// Compares only year and month against the local date. For example, any day in the same
        /// month as today passes, while the same day a year earlier fails.
        /// </summary>
        private static bool IsThisMonth(System.DateTime day)
        {
            System.DateTime today = TimeProvider.LocalNow.Date;

            return day.Year == today.Year && day.Month == today.Month;
        }

        private void ResetMonth()
        {
            BadgeManager.Instance.ResetCurrentMonth();

            Persist();
        }

        private void ShowSpan()
        {
            DebugPlaySpan span = DebugPlayDay.Span;

            Tint(_spanToday, span == DebugPlaySpan.Today);
            Tint(_spanWeek, span == DebugPlaySpan.Week);
            Tint(_spanMonth, span == DebugPlaySpan.Month);
            Tint(_spanYear, span == DebugPlaySpan.Year);
        }

        /// <summary>
        /// Says which span the next press will use.
        /// </summary>
        private static void Tint(Button button, bool on)
        {
            // An unassigned span button is skipped rather than failing the whole tint pass.
            if (button == null)
            {
                return;
            }

            Color active = on ? SpanOn : SpanOff;

            // ColorBlock is a struct, so it is copied, changed and assigned back for the button to
            // take the new colours.
            ColorBlock colors = button.colors;
            colors.normalColor = active;
            colors.selectedColor = Shade(active, Highlighted);
            colors.highlightedColor = Shade(active, Highlighted);
            colors.pressedColor = Shade(active, Pressed);
            button.colors = colors;
        }

        /// <summary>
        /// Scales RGB and keeps alpha. For example, SpanOn pressed at 0.78 gives about (0.273,
        /// 0.585, 0.78).
        /// </summary>
        private static Color Shade(Color color, float by)
        {
            return new Color(color.r * by, color.g * by, color.b * by, color.a);
        }

        private void NameAddButton()
        {
            // For example, a Legs row is labelled "Legs +5".
            Name(_addTime, $"{_category} +{StepMinutes}");
        }

        private static void Name(Button button, string text)
        {
            if (button == null)
            {
                return;
            }

            // Inactive children are searched too, so a hidden label is still named.
            var label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                label.text = text;
            }
        }
    }
}
