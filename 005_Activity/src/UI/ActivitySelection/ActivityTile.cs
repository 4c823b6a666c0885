/*
 * Drives one activity tile in the selection menu. SetUpTile stores the tile data and fills the
 * image, name and movement text, then SetLatestScore and MarkActivityCompleted adjust the score
 * line and the buttons. The tile button, play button and play-again button all raise
 * OnPlayActivity with the stored data, so listeners learn which activity was picked.
 */
using System;
using General;
using General.Configuration;
using TMPro;
using UI.General.Items;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.ActivitySelection
{
    public class ActivityTile : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Starts with a no-op handler, so raising it needs no null check.
        /// </summary>
        public event Action<ActivityTileData> OnPlayActivity = _ => { };

        private ActivityTileData _data;

        [SerializeField]
        private TileButton _tileButton;

        [SerializeField]
        private Button _playButton;

        [SerializeField]
        private Button _playAgainButton;

        [SerializeField]
        private Image _gameImage;
        [SerializeField]
        private Image _checkmark;

        [SerializeField]
        private TextMeshProUGUI _nameText;
        [SerializeField]
        private TextMeshProUGUI _descriptorText;

        [SerializeField]
        private TextMeshProUGUI _scoreText;

        /// <summary>
        /// Reads the stored data, so it is usable only after SetUpTile.
        /// </summary>
        public ModuleType ModuleType => _data.Type;


        protected override void Awake()
        {
            _tileButton.onClick.AddListener(OnPlayActivityClicked);
            _playButton.onClick.AddListener(OnPlayActivityClicked);
            _playAgainButton.onClick.AddListener(OnPlayActivityClicked);
        }

        public void SetUpTile(ActivityTileData tileData)
        {
            _data = tileData;

            _gameImage.sprite = tileData.ActivityTileImage;
            _nameText.text = tileData.DisplayName;
            _descriptorText.text = tileData.MovementDescriptor;
        }

        public void SetLatestScore(int? score)
        {
            // A null score displays as 0, so an unplayed activity and a zero score look alike. The
            // number is wrapped in bold and size rich-text tags.
            var shownScore = score.HasValue ? score.ToString() : "0";
            _scoreText.text = string.Format("Last Score: <b><size=30>{0}</size></b>", shownScore);
        }
        
        public void MarkActivityCompleted(bool completed)
        {
            // Completed tiles swap Play for Play Again and show the checkmark, and both buttons
            // still raise the same event.
            _playButton.gameObject.SetActive(!completed);
            _playAgainButton.gameObject.SetActive(completed);
            _checkmark.gameObject.SetActive(completed);
        }

        private void OnPlayActivityClicked()
        {
            OnPlayActivity(_data);
        }
    }
}
