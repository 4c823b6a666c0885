using General;
using General.PlayHistory;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
	/// <summary>
	/// One of the twelve squares in the calendar panel's year range - a month's name over the figure for how many days of it were played in, or the
	/// word for the month having none, and a note beneath.
	/// </summary>
	public class CalendarYearMonthView : ValvotixMonoBehaviour
	{
		[Tooltip("Fades a month with nothing on it, without letting the row close up around it.")]
		[SerializeField] private CanvasGroup _canvasGroup;

		[Tooltip("Filled from the children by name - Txt_MonthName, Txt_Value and Txt_Subtitle.")]
		[SerializeField] private TMP_Text _monthName;
		[Tooltip("The days played, shown and hidden as one thing with whatever sits beside it.")]
		[SerializeField] private GameObject _valueGroup;
		[SerializeField] private TMP_Text _value;
		[Tooltip("Drawn instead of the count when the month has no active days. Not a zero.")]
		[SerializeField] private GameObject _noValue;
		[SerializeField] private TMP_Text _subtitle;

		[Tooltip("Opens the month behind this square. Dead on a month the calendar will not move to - before the first session there has ever been, " +
		         "or still to come. It carries no target graphic on purpose: the fade below is what says a month is quiet, and a colour transition " +
		         "on top of it would fade the same square twice.")]
		[SerializeField] private Button _button;

		[Tooltip("How far a month with nothing on it is faded. Faded rather than hidden: the twelve are a year whether or not they were played, and " +
		         "a year with holes in it would read as a year with months missing.")]
		[SerializeField, Range(0f, 1f)] private float _quietAlpha = 0.75f;

		private DateTime _month;

		protected override void Awake()
		{
			base.Awake();
			if (_button != null)
			{
				_button.onClick.AddListener(Choose);
			}
		}

		/// <summary>The panel's one subscription per square - it holds the months and decides whether the one chosen is showable, so the square has
		/// no business knowing either.</summary>
		public event System.Action<DateTime> Chosen;

		/// <param name="month">The month this square shows.</param>
		/// <param name="name">The language's own month name, resolved by the caller from the culture's calendar.</param>
		/// <param name="canOpen">Whether the calendar may move to this month at all. Beside <see cref="YearMonth.HasPlayed"/>, which concerns the
		/// figures rather than the range.</param>
		public void Set(YearMonth month, string name, bool canOpen, System.Globalization.CultureInfo culture)
		{
			_month = month.Month;
			_monthName.text = name;

			bool played = month.HasPlayed;
			// Alpha rather than a tint: tinting it would read as a colour judgement rather than a fact about a month.
			_canvasGroup.alpha = played ? 1f : _quietAlpha;
			_valueGroup.SetActive(played);
			_noValue.SetActive(!played);
			if (played)
			{
				// The count is written only when the month has been played; otherwise the value
				// group is hidden and the previous text is left behind it.
				_value.text = month.ActiveDays.ToString(culture);
			}

			YearMonthNote note = YearMonthNote.For(month);
			// The note is worked out from the month's standing and does not depend on the played
			// flag above.
			_subtitle.text = PanelStoryText.Format(note.Term, note.Args);

			if (_button != null)
			{
				// Without a button the square can never be chosen; the fade alone still shows a
				// quiet month.
				_button.interactable = canOpen;
			}
		}

		private void Choose()
		{
			Chosen?.Invoke(_month);
		}
	}
}
