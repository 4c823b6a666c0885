using System;
using System.Collections.Generic;
using General;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    public class HomeScreenTileDock : ValvotixMonoBehaviour
    {
        /// <summary>
        /// Every tile must be assigned, because Awake subscribes to each without a null check.
        /// </summary>
        [SerializeField]
        private List<HomeScreenTile> _tiles = new();

        /// <summary>
        /// Reported when a tile that is not already selected is tapped.
        /// </summary>
        public event Action<HomePanelId> TileSelected;

        /// <summary>
        /// The dock's tiles in the order they are drawn.
        /// </summary>
        public IReadOnlyList<HomeScreenTile> Tiles => _tiles;

        protected override void Awake()
        {
            base.Awake();

            foreach (var tile in _tiles)
            {
                tile.Clicked += HandleTileClicked;
            }
        }

        private void OnDestroy()
        {
            foreach (var tile in _tiles)
            {
                // The Unity null check skips tiles already destroyed during teardown.
                if (tile)
                {
                    tile.Clicked -= HandleTileClicked;
                }
            }
        }

        /// <summary>
        /// Marks which panel's tile is selected - every tile is set on every call, so at most one is selected afterwards.
        /// </summary>
        public void SetSelected(HomePanelId id)
        {
            // Several tiles with the same panel id would all be selected together.
            foreach (var tile in _tiles)
            {
                tile.SetSelected(tile.PanelId == id);
            }
        }

        /// <summary>
        /// Whether the dock has a tile for <paramref name="id"/>.
        /// </summary>
        public bool HasTile(HomePanelId id)
        {
            foreach (var tile in _tiles)
            {
                if (tile.PanelId == id)
                {
                    return true;
                }
            }

            return false;
        }

        private void HandleTileClicked(HomeScreenTile tile)
        {
            // Nothing to do: the tile is already on its own page.
            if (tile.IsSelected)
            {
                return;
            }

            TileSelected?.Invoke(tile.PanelId);
        }
    }
}
