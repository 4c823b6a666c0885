/*
 * Draws a bar graph of play minutes or of a movement metric over a chosen range. It buckets the
 * results by day, month or year and picks a rounded scale from the largest bucket. It then writes
 * the scale labels, sizes one pooled bar per bucket and lays an average line over them. When there
 * is nothing above zero, it hides all of that and shows the no-data object instead.
 */
using System;
using System.Collections.Generic;
using General;
using General.Badges;
using General.PlayHistory;
using General.UI;
using Jaltador.Serializable;
using TMPro;
using UI.PerformanceScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    public class StatsBarGraphView : ValvotixMonoBehaviour
    {
        [Tooltip("The prefab one column is made from.")]
        [SerializeField] private StatsBarView _barPrefab;
        [Tooltip("Where the columns are made. Its width is what they are divided between.")]
        [SerializeField] private RectTransform _barsParent;
        [Tooltip("The group laying the columns out. Read for its padding and spacing, which are width the bars do not get to divide between them.")]
        [SerializeField] private HorizontalLayoutGroup _barsLayout;
        [Tooltip("How much of each column's width the bar itself takes. The rest is the gap.")]
        [Range(0.1f, 1f)]
        [SerializeField] private float _barShareOfColumn = 0.5f;
        [Tooltip("The widest a bar is drawn, however few there are. Twelve columns across a wide graph are slabs without it.")]
        [SerializeField] private float _widestBar = 20f;
        [Tooltip("The value at the top of the scale.")]
        [SerializeField] private TMP_Text _topLabel;
        [Tooltip("Half of it, on the line across the middle.")]
        [SerializeField] private TMP_Text _midLabel;
        [Tooltip("The foot of the scale. Always a nought - it is the one place on this panel where a nought is the axis rather than a figure.")]
        [SerializeField] private TMP_Text _botLabel;
        [Tooltip("Shown instead of the graph when the chosen measure has nothing in the chosen range.")]
        [SerializeField] private GameObject _noData;
        [Tooltip("The line across the plot at the user's average. Optional - a graph without one simply does not draw it.")]
        [SerializeField] private StatsAverageLineView _averageLine;

        private readonly List<StatsBarView> _bars = new List<StatsBarView>();

        public void Draw(BadgeStatsSelection selection, DateTime shown, DateTime today, BadgeCategory category, IReadOnlyList<HomeResult> results, PerformanceMetricData movement, System.Globalization.CultureInfo culture)
        {
            // A year range gets one bar per month, all time gets one bar per year, and any other
            // range gets one bar per day.
            PlayBucketSize size = SizeFor(selection.Range);

            // Movement buckets need both the movement measure and a metric. With the metric null,
            // the graph falls back to minutes for the category.
            PlayBuckets buckets = selection.Measure == BadgeStatMeasure.Movement && movement != null
                ? PlayBuckets.MovementOver(shown, today, movement.MetricID, movement.Unit, results, size)
                : PlayBuckets.MinutesOver(shown, today, category, results, size);

            StatsBarAxis axis = StatsBarAxis.For(buckets.Max);

            if (!axis.HasValues)
            {
                Clear();
                return;
            }

            // The no-data object is hidden here because an earlier empty draw may have shown it.
            _noData.SetActive(false);

            // The bars and the average line are both placed with the same axis, so the line sits
            // on the bars' scale.
            ShowScale(axis, selection, movement, culture);
            DrawBars(buckets, axis, selection.Range, culture);
            DrawAverage(buckets, axis, selection, movement, culture);
        }

        private void DrawBars(PlayBuckets buckets, StatsBarAxis axis, BadgeStatRange range, System.Globalization.CultureInfo culture)
        {
            int count = buckets.Buckets.Count;

            // The layout is rebuilt first, so the rect read next holds the plot's current width
            // and height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_barsParent);

            Rect plot = _barsParent.rect;
            // Take a 300-wide plot with 12 bars, padding 20 and spacing 4. The available width is
            // 300 - 20 - 44 = 236, giving 19.67 a column and 9.83 for the bar at half share. With
            // 3 bars, it comes to 45.3, capped to 20.
            float width = count <= 0 ? 0f : Mathf.Min(Available(plot.width, count) / count * _barShareOfColumn, _widestBar);
            // The stride is worked out once per draw. Bucket i gets a name only when i is a
            // multiple of it, and other bars receive null, which hides their label area.
            int stride = StatsBarLabels.StrideFor(range, count);

            for (int i = 0; i < count; i++)
            {
                StatsBarView bar = BarAt(i);
                bool labelled = StatsBarLabels.IsLabelledAt(i, stride);

                double value = buckets.Buckets[i].Value;

                bar.Set(
                    (float)axis.FractionOf(value),
                    width,
                    plot.height,
                    BarFigure(value, culture),
                    labelled ? StatsBarLabels.TextFor(range, buckets.Buckets[i].Start, culture) : null);
                bar.Show();
            }

            // Pooled bars beyond this draw's count are hidden, not destroyed, so a later draw with
            // more buckets reuses them.
            for (int i = count; i < _bars.Count; i++)
            {
                _bars[i].Hide();
            }
        }

        private void DrawAverage(PlayBuckets buckets, StatsBarAxis axis, BadgeStatsSelection selection, PerformanceMetricData movement, System.Globalization.CultureInfo culture)
        {
            if (_averageLine == null)
            {
                return;
            }

            if (!buckets.HasAverage)
            {
                _averageLine.Hide();
                return;
            }

            // FractionOf clamps an average above the top to 1, so the line stays on the plot.
            _averageLine.Show((float)axis.FractionOf(buckets.Average), AverageText(buckets.Average, selection, movement, culture));
        }

        private static string AverageText(double average, BadgeStatsSelection selection, PerformanceMetricData movement, System.Globalization.CultureInfo culture)
        {
            return selection.Measure == BadgeStatMeasure.Movement && movement != null
                ? MovementStats.Written(average, culture)
                : Minutes(average);
        }

        private float Available(float width, int count)
        {
            if (_barsLayout == null)
            {
                return width;
            }

            // The layout's horizontal padding and the gaps between columns are subtracted, with
            // one gap fewer than the column count. The result is never below zero.
            return Mathf.Max(width - _barsLayout.padding.horizontal - _barsLayout.spacing * Mathf.Max(count - 1, 0), 0f);
        }

        private void ShowScale(StatsBarAxis axis, BadgeStatsSelection selection, PerformanceMetricData movement, System.Globalization.CultureInfo culture)
        {
            ShowScaleLabels(true);

            if (selection.Measure == BadgeStatMeasure.Movement && movement != null)
            {
                _topLabel.text = MovementStats.Written(axis.Top, culture);
                _midLabel.text = MovementStats.Written(axis.Mid, culture);
                _botLabel.text = Foot(culture);

                return;
            }

            _topLabel.text = Minutes(axis.Top);
            _midLabel.text = Minutes(axis.Mid);
            _botLabel.text = Foot(culture);
        }

        private static string Foot(System.Globalization.CultureInfo culture)
        {
            // The foot is a zero written in the given culture, or in the invariant culture when
            // none is given.
            return 0.ToString(culture ?? System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string Minutes(double minutes)
        {
            // Scale values pass through AtLeastOne, so a top of 0.4 minutes reads as 1. A figure
            // without a value gives an empty label.
            DurationFigure figure = DurationFigure.Of(AtLeastOne(minutes));

            return figure.HasValue ? PanelStoryText.Format(figure.Term, figure.Args) : string.Empty;
        }

        private static string BarFigure(double value, System.Globalization.CultureInfo culture)
        {
            // Bar figures are written by MovementStats.Written whichever measure is shown. Zero or
            // less gives null, which hides the figure above an empty column.
            return value > 0d ? MovementStats.Written(AtLeastOne(value), culture) : null;
        }

        // Every figure the graph prints comes through here: a whole number, and never nought
        // for a value above nought, so a visible bar never reads "0".
        private static int AtLeastOne(double value)
        {
            // 0.3 gives 1, 2.5 gives 3 because midpoints round away from zero, and zero or
            // negative gives 0.
            return value > 0d ? Math.Max(1, (int)Math.Round(value, MidpointRounding.AwayFromZero)) : 0;
        }

        private void Clear()
        {
            // Every pooled bar is hidden, not just those from the last draw, and the scale labels
            // and average line go with them.
            foreach (StatsBarView bar in _bars)
            {
                bar.Hide();
            }

            ShowScaleLabels(false);

            if (_averageLine != null)
            {
                _averageLine.Hide();
            }

            _noData.SetActive(true);
        }

        private void ShowScaleLabels(bool shown)
        {
            _topLabel.gameObject.SetActive(shown);
            _midLabel.gameObject.SetActive(shown);
            _botLabel.gameObject.SetActive(shown);
        }

        private StatsBarView BarAt(int index)
        {
            // The pool grows until the index exists. Each new bar is named from the prefab with
            // its pool index, so a prefab "Bar" gives "Bar (0)", "Bar (1)" and so on.
            while (_bars.Count <= index)
            {
                StatsBarView bar = Instantiate(_barPrefab, _barsParent);
                bar.name = $"{_barPrefab.name} ({_bars.Count})";
                _bars.Add(bar);
            }

            return _bars[index];
        }

        private static PlayBucketSize SizeFor(BadgeStatRange range)
        {
            switch (range)
            {
                case BadgeStatRange.Year:
                    return PlayBucketSize.Month;

                case BadgeStatRange.AllTime:
                    return PlayBucketSize.Year;

                default:
                    return PlayBucketSize.Day;
            }
        }
    }
}
