/*
 * Draws one skeleton on a UI canvas out of reusable pieces keyed by name: each joint is a pair of
 * image circles and each bone is a Vectrosity line. The first call for a name creates the objects,
 * and later calls only move or recolour them, so callers must pass stable names every frame. Clear
 * destroys the lines but keeps the joint images, hiding them until they are drawn again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

namespace UI.SkeletonDisplay
{
    public class SkeletonDrawing
    {
        /// <summary>
        /// The outer circle is set to white once, and the inner one takes the caller's colour,
        /// which gives a white-edged dot.
        /// </summary>
        private class SkeletonJointCircles
        {
            public Image Outer;
            public Image Inner;
        }

        private const float JointWidth = 5f;

        private readonly Canvas _skeletonCanvas;
        /// <summary>
        /// A repeated name reuses the existing pair of images instead of creating a new pair.
        /// </summary>
        private readonly Dictionary<string, SkeletonJointCircles> _joints = new Dictionary<string, SkeletonJointCircles>();
        private readonly Dictionary<string, VectorLine> _lines = new Dictionary<string, VectorLine>();
        private readonly Image _circlePrefab;
        private readonly Texture _lineTexture;

        public SkeletonDrawing(Canvas skeletonCanvas, Image circlePrefab, Texture lineTexture)
        {
            _skeletonCanvas = skeletonCanvas;
            _circlePrefab = circlePrefab;
            _lineTexture = lineTexture;
        }

        public void DrawCircle(Vector2 center, float radius, Color color, bool hide, string uniqueName)
        {
            if (!_joints.TryGetValue(uniqueName, out var circles))
            {
                circles = new SkeletonJointCircles()
                {
                    Outer = Object.Instantiate(_circlePrefab, _skeletonCanvas.transform),
                    Inner = Object.Instantiate(_circlePrefab, _skeletonCanvas.transform),
                };
                circles.Outer.name = uniqueName + "_Outer";
                circles.Outer.color = Color.white;
                circles.Inner.name = uniqueName + "_Inner";
                _joints[uniqueName] = circles;
            }

            circles.Outer.enabled = !hide;
            circles.Outer.rectTransform.anchoredPosition = new Vector2(center.x, center.y);
            // The value passed as radius becomes the full width and height. For example, 14 gives
            // a 14-unit outer circle and an 8.4-unit inner one (14 × 0.6).
            circles.Outer.rectTransform.sizeDelta = new Vector2(radius, radius);
            circles.Inner.enabled = !hide;
            circles.Inner.rectTransform.anchoredPosition = new Vector2(center.x, center.y);
            circles.Inner.rectTransform.sizeDelta = new Vector2(radius * 0.6f, radius * 0.6f);
            circles.Inner.color = color;
        }

        public void DrawLine(Vector2 start, Vector2 end, Color color, string uniqueLineName)
        {
            Vector2[] points = { start, end };

            // For an existing line only the two points are swapped, so the width, texture and
            // canvas set at creation stay as they were.
            if (_lines.TryGetValue(uniqueLineName, out var line))
            {
                line.points2.Clear();
                line.points2.AddRange(points);
            }
            else
            {
                line = VectorLine.SetLine(color, points);
                line.name = uniqueLineName;
                line.texture = _lineTexture;
                line.SetCanvas(_skeletonCanvas, false);
                line.SetWidth(JointWidth);
                _lines[uniqueLineName] = line;

                // When new lines/dots added, move ALL circles to top
                foreach (var circles in _joints.Values)
                {
                    // A new line is added after the circles in the canvas hierarchy and would draw
                    // over them, so every circle is moved last to keep the joints on top.
                    circles.Outer.transform.SetAsLastSibling();
                    circles.Inner.transform.SetAsLastSibling();
                }
            }

            line.color = color;
            // Draw pushes the updated points and colour to the line's mesh, so it runs on both
            // paths.
            line.Draw();
        }

        /// <summary>
        /// Only the lines are destroyed; joint images remain but are hidden until drawn next.
        /// </summary>
        public void Clear()
        {
            // Lines are destroyed rather than hidden, so the next DrawLine for a name builds a
            // fresh line and raises the circles again.
            foreach (string key in _lines.Keys)
            {
                VectorLine line = _lines[key];
                VectorLine.Destroy(ref line);
            }

            // The dictionary is emptied after the loop, because removing entries while enumerating
            // Keys would throw.
            _lines.Clear();

            foreach (var circles in _joints.Values)
            {
                circles.Outer.enabled = false;
                circles.Inner.enabled = false;
            }
        }
    }
}
