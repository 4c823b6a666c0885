/*
 * Fills one recap row and toggles its visibility. Set copies the activity's localization term and
 * preview sprite from the tile data, then formats the total minutes through DurationFigure and
 * PanelStoryText. Only when the optional recency label is assigned does it add a last-played
 * phrase from LastPlayedFigure.
 */
using System;
using General;
using General.PlayHistory;
using I2.Loc;
using TMPro;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One activity row in ActivityRecapPanel: preview, localized name, total time played, and
    /// when it was last played.
    /// </summary>
    public class ActivityRecapEntryView : ValvotixMonoBehaviour
    {
        [Tooltip("The activity's name, set as a term rather than as text so a language change re-words it without the panel having to be open.")]
        [SerializeField] private Localize _nameLocalizer;
        [Tooltip("The activity's preview art, filling the frame. An Image rather than a ProceduralImage field so the rounding stays the frame's business, not this class's.")]
        [FormerlySerializedAs("_icon")][SerializeField] private Image _preview;
        [Tooltip("Total time ever played, as one string - the figure here is not set apart at hero size the way the stat showers' numbers are.")]
        [SerializeField] private TMP_Text _totalTime;
        [Tooltip("How long ago this session was - today, three days ago, two months ago. The row is a history, and a history that does not say when is a list.")]
        [SerializeField] private TMP_Text _when;

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Null data returns before anything is written, so the row keeps whatever an earlier call
        /// set. Visibility is never changed here; that is left to Show and Hide.
        /// </summary>
        public void Set(ActivityTileData data, int minutes, DateTime played, DateTime today)
        {
            if (data == null)
            {
                return;
            }
            _nameLocalizer.Term = data.DisplayNameKey;
            _preview.sprite = data.ActivityPreviewIcon;
            var figure = DurationFigure.Of(minutes);
            // When DurationFigure has no value, the label is cleared rather than left holding a
            // previous row's total.
            _totalTime.text = figure.HasValue ? PanelStoryText.Format(figure.Term, figure.Args) : string.Empty;
            // The recency label is optional. Name, art and total are all written before this
            // check, so a row without it still shows them.
            if (_when == null)
            {
                return;
            }
            // Recency is measured against the caller's today rather than read from the clock here.
            var lastPlayed = LastPlayedFigure.For(played, today);
            _when.text = PanelStoryText.Format(lastPlayed.Term, lastPlayed.Args);
        }
    }
}
