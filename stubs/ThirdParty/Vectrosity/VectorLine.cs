// Stand-in for the Vectrosity line library (Vectrosity.VectorLine): a line's points, colour, width and
// canvas, as the callers set them; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public class VectorLine
    {
        public string name;
        public Texture texture;
        public Color color;
        public List<Vector2> points2 = new List<Vector2>();
        private Canvas _canvas;
        private float _width = 1f;

        public VectorLine(string name, List<Vector2> points, float width)
        {
            this.name = name;
            points2 = points;
            _width = width;
        }

        public static VectorLine SetLine(Color color, params Vector2[] points)
        {
            return new VectorLine("Line", new List<Vector2>(points), 1f) { color = color };
        }

        public static void Destroy(ref VectorLine line)
        {
            // Only clears the caller's reference; Vectrosity also destroys the line's objects.
            line = null;
        }

        public void SetCanvas(Canvas canvas, bool worldPositionStays = true)
        {
            _canvas = canvas;
        }

        public void SetWidth(float width)
        {
            _width = width;
        }

        public void Draw()
        {
        }
    }
}
