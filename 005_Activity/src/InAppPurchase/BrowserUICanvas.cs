/*
 * Raises OnResize whenever Unity reports a size change of the canvas RectTransform, and exposes
 * the CanvasScaler that BrowserUI then recomputes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace InAppPurchase
{
    [RequireComponent(typeof(Canvas))]
    public class BrowserUICanvas : MonoBehaviour
    {
        public event Action OnResize;

        public CanvasScaler Scaler => _scaler;

        [SerializeField] private CanvasScaler _scaler;

        private void OnRectTransformDimensionsChange()
        {
            OnResize?.Invoke();
        }
    }
}
