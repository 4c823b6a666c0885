/*
 * Spawns star popups as children of this UI transform, offset horizontally according to where an
 * item sits left or right of the game camera.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class StarPopupManager : MonoBehaviour
    {
        [SerializeField] private Camera _gameCamera;
        [SerializeField] private StarPopup _starPopup;
        private const float MaxX = 900f;
        private const float RightXLimit = 600f;

        public void CreateStarPopup(Vector3 itemPosition)
        {
            Vector3 itemVector = itemPosition - _gameCamera.transform.position;
            Vector3 localVector = _gameCamera.transform.InverseTransformVector(itemVector);
            // Camera-local x is divided by 5, so an item 2.5 units to the right gives 0.5, which
            // becomes x = 450.
            CreateStarPopup(localVector.x / 5f);
        }

        public void CreateStarPopup(float relativeX)
        {
            // Clamped to ±1 and scaled by 900; the right side is then capped at 600, while the
            // left can reach -900.
            float x = Mathf.Clamp(relativeX, -1f, 1f) * MaxX;
            if (x > RightXLimit)
            {
                x = RightXLimit;
            }

            RectTransform popup = Instantiate(_starPopup, transform).GetComponent<RectTransform>();
            popup.anchoredPosition = new Vector2(x, 0);
        }
    }
}
