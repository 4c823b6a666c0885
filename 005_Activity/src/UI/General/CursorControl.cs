/*
 * Singleton that swaps the hardware cursor between a default texture, a pointer texture for
 * hovering, and a hidden state. Awake loads both textures from ResourceList, applies Default, and
 * subscribes to scene changes. Each active scene change then resets the cursor to Default through
 * Instance.
 */
using General.Globals;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.General
{
    public class CursorControl : Singleton<CursorControl>
    {
        /// <summary>
        /// Static so that the static scene-change handler and every call through Instance use the
        /// same loaded textures.
        /// </summary>
        private static Texture2D _defaultCursor;
        private static Texture2D _mouseOverCursor;
        
        /// <summary>
        /// Hotspots are pixel offsets inside each texture that mark the click point, so each
        /// texture has its own.
        /// </summary>
        private readonly Vector2 _hotSpotDefault = new Vector2(2, 1);
        private readonly Vector2 _hotSpotMouseOver = new Vector2(9, 1);
        private readonly CursorMode _cursorMode = CursorMode.Auto;

        protected override void Awake()
        {
            base.Awake();
            
            _defaultCursor = ResourceList.Load<Texture2D>(ResourceList.Image.Textures_GUI_mouse_cursor);
            _mouseOverCursor = ResourceList.Load<Texture2D>(ResourceList.Image.Textures_GUI_cursorPointer);
            
            SceneManager.activeSceneChanged += OnSceneChanged;
            
            SetCursorState(CursorState.Default);
        }

        private static void OnSceneChanged(Scene oldScene, Scene newScene)
        {
            Instance.SetCursorState(CursorState.Default);
        }

        public void SetCursorState(CursorState state)
        {
            switch (state)
            {
                case CursorState.Default:
                    Cursor.SetCursor(_defaultCursor, _hotSpotDefault, _cursorMode);
                    Cursor.visible = true;
                    break;
                case CursorState.MouseOver:
                    Cursor.SetCursor(_mouseOverCursor, _hotSpotMouseOver, _cursorMode);
                    Cursor.visible = true;
                    break;
                // Hidden changes only visibility; the last texture stays set and reappears when
                // another state is chosen.
                case CursorState.Hidden:
                    Cursor.visible = false;
                    break;
            }
        }
    }
}
