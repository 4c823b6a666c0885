/*
 * Displays one activity tile and, when pressed, starts that activity's pre-activity setup.
 * SetContent stores the tile data and styles the tile. The item marked as next gets a green
 * border, the wider border width and the play badge. The click handler builds an analytics event
 * name from the stored data and passes the same data to the scene's activity select controller.
 */
using System.Collections.Generic;
using General;
using General.Attributes;
using General.Badges;
using General.Configuration;
using General.JaltadorAnalytics;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UI.ActivitySelection;
using UI.General;
using Globals = General.Globals;

namespace UI.HomeScreen
{
    /// <summary>
    /// A component that holds an activity's tile data and opens its pre-activity setup
    /// when it is clicked.
    /// </summary>
    public class ProgramItem : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Filled from the scene through the FindInScene attribute, not set in the inspector.
        /// </summary>
        [FindInScene]
        private ActivitySelectController _controller;
        
        [SerializeField]
        private Button _button;
        
        [SerializeField]
        private Localize _nameDisplay;
        [SerializeField]
        private Image _activityPreview;

        [SerializeField]
        private Image _categoryIcon;
        [SerializeField]
        private Localize _categoryDisplay;

        [SerializeField]
        private UnityEngine.UI.ProceduralImage.ProceduralImage _border;
        [SerializeField]
        private GameObject _playBadge;

        [SerializeField]
        private List<Graphic> _coloredGraphics = new List<Graphic>();

        /// <summary>
        /// Border width for the tile marked as next; _otherBorderWidth applies to every other tile.
        /// </summary>
        [SerializeField]
        private float _nextBorderWidth = 4f;
        [SerializeField]
        private float _otherBorderWidth = 2f;

        

        public ActivityTileData Data { get; private set; }

        protected override void Start()
        {
            base.Start();
            // The click listener is added once, in Start.
            _button.onClick.AddListener(OnProgramButtonClick);
        }

        public void SetContent(ActivityTileData activityInfo, BadgeCategoryData categoryData, bool isNextItem) {
            Data = activityInfo;

            _border.color = isNextItem ? UIColors.NicerGreen : UIColors.MediumBlueGrey;
            _border.BorderWidth = isNextItem ? _nextBorderWidth : _otherBorderWidth;
            _playBadge.SetActive(isNextItem);
            // These graphics get the same dark text colour whether or not the item is next.
            foreach (Graphic graphic in _coloredGraphics) {
                graphic.color = UIColors.DarkBlueText;
            }

            _activityPreview.sprite = activityInfo.ActivityPreviewIcon;
            // The category icon always uses the BadgeType.New sprite of the category.
            _categoryIcon.sprite = categoryData.GetSprite(BadgeType.New);
            _nameDisplay.Term = activityInfo.DisplayNameKey;
            _categoryDisplay.Term = categoryData.CategoryNameKey;
        }

        private void OnProgramButtonClick()
        {
            // For example, a DisplayName of "Reach" sends "Reach Program Panel Activity Button".
            Globals.Singleton<AnalyticsManager>.Instance.SendButtonClickedEvent(Data.DisplayName + " Program Panel Activity Button");
            _controller.GoToPreActivitySetup(Data);
        }
    }
}
