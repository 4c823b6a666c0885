namespace UI.HomeScreen.Panels
{
    using System;

    /// <summary>
    /// What one standing figure of the Activity stage has to say, for the view to turn into
    /// terms and their arguments.
    /// </summary>
    public readonly struct ActivityStat
    {
        public string TitleTerm { get; }
        public int? Value { get; }
        public string UnitTerm { get; }

        /// <summary>
        /// A second number for a figure that takes two to say - the 21 beside the 4 in "4 h
        /// 21 min" - with its unit. Null, with no unit, for the figures that are one number.
        /// </summary>
        public int? SecondValue { get; }
        public string SecondUnitTerm { get; }

        public string SubtitleTerm { get; }
        public object[] SubtitleArgs { get; }

        /// <summary>
        /// Zero is a value and is drawn. Only null means there is nothing to state.
        /// </summary>
        public bool HasValue => Value != null;
        public bool HasSecondValue => SecondValue != null;
        public bool HasSubtitle => !string.IsNullOrEmpty(SubtitleTerm);

        public ActivityStat(string titleTerm, int? value, string unitTerm, string subtitleTerm = null,
            object[] subtitleArgs = null, int? secondValue = null, string secondUnitTerm = null)
        {
            TitleTerm = titleTerm;
            Value = value;
            UnitTerm = unitTerm;
            SubtitleTerm = subtitleTerm;
            // Never null, so formatting a subtitle always receives an argument array, empty when
            // none was given.
            SubtitleArgs = subtitleArgs ?? Array.Empty<object>();
            SecondValue = secondValue;
            SecondUnitTerm = secondUnitTerm;
        }
    }
}
