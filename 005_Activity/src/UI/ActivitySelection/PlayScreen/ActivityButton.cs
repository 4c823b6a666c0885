/*
 * Drives one activity tile on the play screen. SetContent fills the tile's text, icon, badge,
 * preview image and availability from an ActivityTileData, and the select panel calls it both when
 * creating tiles and when refreshing them. Pressing the tile, or marking it recommended, runs
 * SetSelected. SetSelected shows the border, pushes the tile's data into the info display and
 * reports to the panel, which then deselects every other tile. The Recommended and New states
 * share one label image, so whichever was set last is the one shown.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

using GlobalBehaviours;
using I2.Loc;
using General.Badges;
using General.Globals;
using Jaltador.Serializable;
using General.Configuration;
using General.Utilities;
using General.Debugging;

namespace UI.ActivitySelection.PlayScreen
{
    public class ActivityButton : global::General.ValvotixMonoBehaviour
    {
        /// <summary>
        /// Found in the scene rather than assigned. SetSelected reports back to this panel so it
        /// can deselect the other tiles.
        /// </summary>
        [global::General.Attributes.FindInScene] private ActivitySelectPanel _selectPanel = default;
        [global::General.Attributes.FindInScene] private GameInfoDisplay _infoDisplay = default;

        [SerializeField] private Button _button = default;
        [SerializeField] private Localize _titleTextLocalizer = default;
        [SerializeField] private Localize _goalLocalizer = default;
        [SerializeField] private Localize _movementLocalizer = default;
        [SerializeField] private Image _icon = default;
        [SerializeField] private Image _lockIcon = default;

        [SerializeField] private Image _border = default;

        [FormerlySerializedAs("_badge")]
        [SerializeField] private Image _label = default;

        [FormerlySerializedAs("_badgeTextLocalizer")]
        [SerializeField] private  Localize _labelTextLocalizer = default;


        /// <summary>
        /// Localization terms and widths for the shared label image. Each state writes its own
        /// width into the label and keeps the label's current height.
        /// </summary>
        private const string RecommendedKey = "ActivitySelect/Recommended";
        private const string NewKey = "ActivitySelect/New";
        private const float RecommendedLabelWidth = 250f;
        private const float NewLabelWidth = 180f;

        [SerializeField] private Image _previewImage = default;

        [SerializeField] private global::General.Badges.Badge _badge = default;
        [SerializeField] private BadgeDataList _badgeData = default;

        [SerializeField] private CanvasGroup _canvasGroup = default;

        [SerializeField] private UI.General.MouseOverCursor _mouseOverCursor = default;
        [SerializeField] private GameObject _unavailableInSeatedLabel = default;

        [SerializeField] private Color _recommendedColor = Color.red;
        [SerializeField] private Color _newColor = Color.blue;

        /// <summary>
        /// Null until SetContent runs, and until then ModuleType reports ModuleType.None.
        /// </summary>
        private ActivityTileData _data;
        public ActivityTileData Data => _data;
        public ModuleType ModuleType => _data != null ? _data.Type : ModuleType.None;

        /// <summary>
        /// Guards SetSelected against re-entry. It also tells SetContent to refresh the info
        /// display when this tile is the selected one.
        /// </summary>
        private bool _currentlySelected;

        protected override void Awake()
        {
            base.Awake();

            // Tiles start unselected and unlabelled; SetSelected, SetRecommended or SetNew turn
            // these elements back on.
            _border.enabled = false;
            _label.gameObject.SetActive(false);
            _button.onClick.AddListener(OnPressed);
        }

        public void SetContent(ActivityTileData data, bool hasPlayedPreviously)
        {
            _data = data;

            _titleTextLocalizer.Term = data.DisplayNameKey;
            _icon.sprite = data.ActivityIcon;
            // The lock icon shows when the activity is not playable under the current premium
            // status. Only stance, below, decides whether the button can be clicked.
            _lockIcon.gameObject.SetActive(!data.IsPlayable(Singleton<GlobalBehaviour>.Instance.IAPManager.IsPremium));
            var stance = GlobalBehaviours.Global.UserSettings.PlayingUser.SavedStance;
            // The badge shown is the primary badge category for this module in the user's saved
            // stance, so the same activity can show a different badge after a stance change.
            var badgeCategory = BadgeVariables.GetPrimaryCategoryForModule(data.Type, stance);

            var badgeInfo = SingletonC<BadgeManager>.Instance.GetSnapshotOfBadge(badgeCategory);
            var badgeData = _badgeData.GetDataForBadge(badgeInfo.BadgeType);
            var categoryData = _badgeData.GetDataForCategory(badgeCategory);
            
            _badge.SetBadge(badgeData.Sprite, categoryData.GetSprite(badgeInfo.BadgeType));
            _goalLocalizer.Term = data.GoalDescriptorKey;
            _movementLocalizer.Term = data.MovementDescriptorKey;
            _previewImage.sprite = data.ActivityTileImage;
            _previewImage.rectTransform.anchoredPosition = new Vector2(0f, data.ActivityButtonImageOffset);
            // Seated users can only use activities flagged AvailableInSitting, while every other
            // stance sees all activities. Unavailable tiles are drawn at half opacity, show the
            // seated label and ignore clicks and cursor hover.
            bool available = (stance == SimpleStance.Sitting && data.AvailableInSitting) || (stance != SimpleStance.Sitting);
            var alpha = available ? 1f : 0.5f; 
            _canvasGroup.alpha = alpha;
            _unavailableInSeatedLabel.SetActive(!available);
            _button.enabled = available;
            _mouseOverCursor.enabled = available;
            
            // Keeps the info display in step when the selected tile's data is replaced during a
            // refresh.
            if (_currentlySelected)
            {
                _infoDisplay.SetContent(_data);
            }

            // A new activity is labelled New only while the user has not played it. The panel
            // passes true once total play time reaches one minute.
            if (data.IsNewActivity)
            {
                if (hasPlayedPreviously) return;
                SetNew();
            }
        }

        private void OnPressed()
        {
            SetSelected();
        }

        /// <summary>
        /// _currentlySelected must be set before calling the panel. The panel calls SetSelected on
        /// this tile again, and the early return stops that from recursing.
        /// </summary>
        public void SetSelected()
        {
            if (_currentlySelected)
                return;

            _currentlySelected = true;
            _border.enabled = true;
            _infoDisplay.SetContent(_data);
            _selectPanel.SetSelectedButton(this);
        }

        /// <summary>
        /// Shows the label in _recommendedColor and then selects this tile, so a freshly built
        /// panel starts with its recommendation selected.
        /// </summary>
        public void SetRecommended()
        {
            _label.gameObject.SetActive(true);
            _label.color = _recommendedColor;
            _label.rectTransform.sizeDelta = new Vector2(RecommendedLabelWidth, _label.rectTransform.sizeDelta.y);
            _labelTextLocalizer.Term = RecommendedKey;
            OnPressed();
        }

        public void SetNew()
        {
            _label.gameObject.SetActive(true);
            _label.color = _newColor;
            _label.rectTransform.sizeDelta = new Vector2(NewLabelWidth, _label.rectTransform.sizeDelta.y);
            _labelTextLocalizer.Term = NewKey;
        }

        /// <summary>
        /// Clears only the border and the flag; the info display is left for the newly selected
        /// tile to overwrite.
        /// </summary>
        public void Deselect()
        {
            _border.enabled = false;
            _currentlySelected = false;
        }
    }
}
