using General.Badges;
using TMPro;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
  /// <summary>
  /// A badge rung for the home screen's badge stage.
  ///
  /// <para>
  /// It renders the same badge it always has; only the layout differs, with a progress track and
  /// the minutes under it.
  /// </para>
  /// </summary>
  public class LargeBadgeRendererView : BadgeRungView
  {
    [Tooltip("The track under the badge. Fills with the stretch, not with the month.")]
    [SerializeField] private HomeScreenTileProgressBar _progressBar;
    [Tooltip("The two figures under the track - how far into this stretch, and how long it is.")]
    [SerializeField] private TMP_Text _minutes;

    private const string MinutesTerm = "HomeScreen/BadgeStage/ProgressMinutes";

    /// <summary>Plays the track's completion.</summary>
    public void PlayComplete() => _progressBar.PlayComplete();

    /// <remarks>
    /// The two figures under the badge - the minutes this stretch has taken, and how long the
    /// whole stretch is.
    /// </remarks>
    public void Set(
      BadgeRung rung,
      BadgeCategory category,
      BadgeDataList data,
      int minutesInto,
      int minutesFor,
      float progress)
    {
      SetBadge(rung, category, data);

      // Straight to the resting length: the bar is laid out when the slot is shown, so an
      // animation started here would be computed against a width that does not exist yet.
      _progressBar.SetImmediate(progress);
      // The arguments are minutes in this stretch and its full length, not the month's total,
      // matching the progress bar.
      _minutes.text = PanelStoryText.Format(MinutesTerm, minutesInto, minutesFor);

      Show();
    }
  }
}
