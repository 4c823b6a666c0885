/*
 * On mobile, adds a fixed amount to a TextMeshPro font size once.
 */
using General.Attributes;
using TMPro;
using UnityEngine;

namespace UI.General.Scalers
{
	[RequireComponent(typeof(TMP_Text))]
    public class MobileFontSizeAdjuster : MobileScaler
    {
        [GetComponent] private TMP_Text _text;
        [SerializeField] private int _fontSizeChange;

        protected override void Scale()
        {
	        // With auto-sizing on, only the upper bound of the auto-size range is raised; the
	        // minimum size is left unchanged.
	        if (_text.enableAutoSizing)
	        {
		        _text.fontSizeMax += _fontSizeChange;
	        }
	        else
	        {
		        _text.fontSize += _fontSizeChange;
	        }
        }
    }
}
