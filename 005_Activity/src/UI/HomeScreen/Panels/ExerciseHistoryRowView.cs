using General;
using I2.Loc;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using General.PlayHistory;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// A row in the Exercise History panel - the picture, the name, and its figures.
    ///
    /// It is told two things at once because together they make a row: the catalogue's model for what
    /// the activity is - the picture and the name - and its entry in the <see cref="ExerciseHistory"/>
    /// report - which activity and the figures.
    ///
    /// Unlike the table's column labels the figures are told, not looked up: there is one row per
    /// activity, each with its own numbers.
    /// </summary>
    public class ExerciseHistoryRowView : ValvotixMonoBehaviour
    {
        [Tooltip("The activity's name, set as a term rather than as text so a language change re-words it without the page having to be open.")]
        [SerializeField] private Localize _nameLocalizer;

        [Tooltip("The activity's preview art, filling the frame. An Image rather than a ProceduralImage field so the rounding stays the frame's business, not this class's.")]
        [FormerlySerializedAs("_icon")]
        [SerializeField] private Image _preview;

        [Tooltip("How many sessions of it there have been. Empty for an activity never played.")]
        [SerializeField] private TMPro.TMP_Text _plays;

        [Tooltip("Total time ever played, as one string. Empty for an activity never played.")]
        [SerializeField] private TMPro.TMP_Text _time;

        [Tooltip("How long ago the last session was, in words. The one column that speaks for an activity with nothing on it.")]
        [SerializeField] private TMPro.TMP_Text _lastPlayed;

        [Tooltip("The debug buttons that put play on this row's activity. Hidden outside debug mode by the panel they sit on, and left out entirely in a row that has none.")]
        [SerializeField] private ActivityTimeDebugControls _timeDebug;

        /// <summary>Shows the row.</summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>Hides the row.</summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Fills the row from the catalogue's model for the activity and its report entry.
        /// A null model leaves the row as it was.
        /// </summary>
        public void Set(ActivityTileData data, ExerciseHistoryEntry entry, System.DateTime today, System.Globalization.CultureInfo culture)
        {
            // The name, picture and figures are all left from the last call, so a pooled row keeps
            // its previous activity's content.
            if (data == null)
            {
                return;
            }

            _nameLocalizer.Term = data.DisplayNameKey;
            _preview.sprite     = data.ActivityPreviewIcon;

            // Zero plays shows blank rather than "0", leaving the last-played column as the only
            // one speaking for an unplayed activity.
            _plays.text        = entry.Plays > 0 ? entry.Plays.ToString(culture) : string.Empty;

            // A figure with no value, as for an activity never played, leaves the time column
            // blank instead of formatting a zero.
            var durationFigure = DurationFigure.Of(entry.Minutes);
            _time.text         = durationFigure.HasValue ? PanelStoryText.Format(durationFigure.Term, durationFigure.Args) : string.Empty;

            // Unlike the other figures this one is always formatted, so even an unplayed activity
            // gets wording here.
            var lastFigure     = LastPlayedFigure.For(entry.LastPlayed, today);
            _lastPlayed.text   = PanelStoryText.Format(lastFigure.Term, lastFigure.Args);

            // The debug controls are optional on the prefab; a row without them simply skips
            // pointing them at the activity.
            if (_timeDebug != null)
            {
                // The entry's module, not the model's type, is what the debug buttons act on; the
                // view joins them so they match.
                _timeDebug.SetActivity(entry.Module);
            }
        }
    }
}
