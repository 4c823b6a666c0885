using System.Collections;
using General;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.RockClimb
{
    /// <summary>
    /// Shows an indicator following a hazard's horizontal position until the hazard
    /// comes onto the screen
    /// </summary>
    public class HazardIndicatorController : ValvotixMonoBehaviour
    {
        [SerializeField] private Image _hazardIndicatorPrefab;
        [SerializeField] private Canvas _parentCanvas;
        
        private const float OnScreenMark = .95f;

        public void SpawnIndicatorForHazard(FallingRock hazard)
        {
            StartCoroutine(SpawnIndicator(hazard));
        }

        /// <summary>
        /// Follows the hazard's horizontal position with an indicator until the hazard drops below
        /// the viewport mark, then returns the indicator to the pool.
        /// </summary>
        private IEnumerator SpawnIndicator(FallingRock hazard)
        {
            // Wait a frame before showing an indicator for the hazard
            yield return null;
            Camera cam = Camera.main;
            var parentCanvasRect = _parentCanvas.transform as RectTransform;
            // Canvas width in canvas units. Viewport X (0..1) times this width gives the anchored
            // X, so with a width of 1920, viewport 0.25 maps to 480.
            var canvasWidth = parentCanvasRect.sizeDelta.x;

            Image newIndicator = GetNewHazardIndicator();
            
            bool isOnScreen = false;
            while (!isOnScreen)
            {
                if (hazard == null)
                {
                    break;
                }
                Vector3 hazardPosWorld = hazard.transform.position;
                Vector3 hazardPosViewport = cam.WorldToViewportPoint(hazardPosWorld);
                
                newIndicator.rectTransform.anchoredPosition = new Vector2(
                    hazardPosViewport.x * canvasWidth, 
                    0
                );

                // Viewport Y below 0.95 means the hazard has come far enough into view.
                isOnScreen = hazardPosViewport.y < OnScreenMark;
                
                // Wait till next frame to check again
                yield return null;
            }
            
            // If the hazard is destroyed before reaching the mark, the loop stops early
            // and the indicator is still returned.
            newIndicator.gameObject.DestroyPooled();
        }

        private Image GetNewHazardIndicator()
        {
            
            // Pooled objects may come back with another parent and scale, so both are reset.
            Image newIndicator = _hazardIndicatorPrefab.gameObject.GetPooledObject()
                .GetComponent<Image>();
            
            newIndicator.rectTransform.SetParent(_parentCanvas.transform);
            newIndicator.rectTransform.localScale = Vector3.one;

            return newIndicator;
        }
    }
}
