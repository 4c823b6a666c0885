// Stand-in for the Shapes drawing library (Shapes: Disc, Polyline, PolylinePoint): the members the
// callers set and read; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Shapes
{
    public abstract class ShapeRenderer : MonoBehaviour
    {
        public Color Color = Color.white;
        public int SortingOrder;
    }

    public class Disc : ShapeRenderer
    {
        public float Radius = 1f;
    }

    [System.Serializable]
    public struct PolylinePoint
    {
        public Vector3 point;

        public PolylinePoint(Vector3 point)
        {
            this.point = point;
        }
    }

    public class Polyline : ShapeRenderer
    {
        public List<PolylinePoint> points = new List<PolylinePoint>();
        public float Thickness = 0.125f;
        public bool Closed;

        public void SetPoints(IEnumerable<PolylinePoint> newPoints)
        {
            points = new List<PolylinePoint>(newPoints);
        }
    }
}
