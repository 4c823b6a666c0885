/*
 * Serializable settings for one outline layer of a PolylineProgressBar: a colour and thickness set
 * in the Inspector, plus the PolylineWithCaps child that RefreshPolyline creates and replaces.
 */
using UnityEngine;

namespace UI.General
{
    [System.Serializable]
    public class ProgressBarOutline
    {
        [SerializeField] public PolylineWithCaps PolyLineBar;
        [SerializeField] private Color _color = Color.blue;
        [SerializeField] private float _thickness = 0.5f;

        public Color Color => _color;
        public float Thickness => _thickness;

        public ProgressBarOutline(Color color, float thickness)
        {
            _color = color;
            _thickness = thickness;
        }
    }
}
