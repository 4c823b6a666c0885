// Stand-in for the Unity engine's geometry values (Rect, Bounds, RectOffset, Ray, Plane): real arithmetic,
// written from the callers in this repository.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable, JsonObject(MemberSerialization.Fields)]
    public struct Rect : IEquatable<Rect>
    {
        [SerializeField] private float m_XMin, m_YMin, m_Width, m_Height;
        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public Rect(Rect source) : this(source.x, source.y, source.width, source.height) { }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);

        public Vector2 position { get => new Vector2(x, y); set { x = value.x; y = value.y; } }
        public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
        public Vector2 center { get => new Vector2(x + width / 2f, y + height / 2f); set { x = value.x - width / 2f; y = value.y - height / 2f; } }
        public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
        /// <summary>
        /// Unlike Unity, where xMin is the stored x and xMax is x + width, both getters here order
        /// the two edges. A rect with negative width therefore gives the same xMin and xMax as its
        /// flipped form: x 10 with width -4 gives xMin 6 and xMax 10, where Unity gives 10 and 6.
        /// The setters then work out width from these ordered values.
        /// </summary>
        public float xMin { get => Math.Min(x, x + width); set { var old = xMax; x = value; width = old - x; } }
        public float yMin { get => Math.Min(y, y + height); set { var old = yMax; y = value; height = old - y; } }
        public float xMax { get => Math.Max(x, x + width); set => width = value - x; }
        public float yMax { get => Math.Max(y, y + height); set => height = value - y; }

        public void Set(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point) => Contains((Vector2)point);
        /// <summary>
        /// allowInverse is ignored. Because xMin and xMax are already ordered, the check always
        /// acts as Unity does when allowInverse is true.
        /// </summary>
        public bool Contains(Vector3 point, bool allowInverse) => Contains((Vector2)point);
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        /// <summary>
        /// As with Contains, the flag is dropped and negative sizes are always treated as flipped,
        /// which Unity does only when allowInverse is true.
        /// </summary>
        public bool Overlaps(Rect other, bool allowInverse) => Overlaps(other);

        public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect other) => this == other;
        public override bool Equals(object other) => other is Rect r && this == r;
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public Rect Add(Rect rect) => new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical);
        public Rect Remove(Rect rect) => new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical);
        public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
    }

    [Serializable, JsonObject(MemberSerialization.Fields)]
    public struct Bounds : IEquatable<Bounds>
    {
        [SerializeField] private Vector3 _center, _extents;

        public Bounds(Vector3 center, Vector3 size) { _center = center; _extents = size * 0.5f; }

        public Vector3 center { get => _center; set => _center = value; }
        public Vector3 size { get => _extents * 2f; set => _extents = value * 0.5f; }
        public Vector3 extents { get => _extents; set => _extents = value; }
        public Vector3 min { get => _center - _extents; set => SetMinMax(value, max); }
        public Vector3 max { get => _center + _extents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max) { _extents = (max - min) * 0.5f; _center = min + _extents; }
        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds bounds) { Encapsulate(bounds.min); Encapsulate(bounds.max); }
        public void Expand(float amount) => _extents += new Vector3(amount, amount, amount) * 0.5f;
        public void Expand(Vector3 amount) => _extents += amount * 0.5f;

        public bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }

        public bool Intersects(Bounds o) => min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;
        public Vector3 ClosestPoint(Vector3 point) => Vector3.Max(min, Vector3.Min(max, point));

        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

        public bool IntersectRay(Ray ray, out float distance)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (var i = 0; i < 3; i++)
            {
                var o = ray.origin[i]; var d = ray.direction[i];
                if (Math.Abs(d) < 1e-9f) { if (o < min[i] || o > max[i]) { distance = 0f; return false; } continue; }
                var t1 = (min[i] - o) / d; var t2 = (max[i] - o) / d;
                tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            distance = Math.Max(tmin, 0f);
            return tmax >= Math.Max(tmin, 0f);
        }

        public static bool operator ==(Bounds a, Bounds b) => a._center == b._center && a._extents == b._extents;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public bool Equals(Bounds other) => this == other;
        public override bool Equals(object other) => other is Bounds b && this == b;
        public override int GetHashCode() => _center.GetHashCode() ^ (_extents.GetHashCode() << 2);
        public override string ToString() => $"Center: {_center}, Extents: {_extents}";
    }

    public struct Ray
    {
        private Vector3 _direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + _direction * distance;
        public override string ToString() => $"Origin: {origin}, Dir: {_direction}";
    }

    public struct Ray2D
    {
        public Ray2D(Vector2 origin, Vector2 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector2 origin { get; set; }
        /// <summary>
        /// The setter stores the value as given, while Unity's Ray2D normalizes it on set, as the
        /// constructor here does.
        /// </summary>
        public Vector2 direction { get; set; }
        public Vector2 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }
        public Plane(Vector3 a, Vector3 b, Vector3 c) : this(Vector3.Cross(b - a, c - a), a) { }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(normal, point) + distance;

        public bool Raycast(Ray ray, out float enter)
        {
            var vdot = Vector3.Dot(ray.direction, normal);
            var ndot = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
