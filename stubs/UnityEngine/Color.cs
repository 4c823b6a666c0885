// Stand-in for the Unity engine's colour and curve types (Color, Color32, ColorUtility, Gradient, AnimationCurve):
// real arithmetic and evaluation, written from the callers in this repository.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable, JsonObject(MemberSerialization.Fields)]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public float this[int index]
        {
            get => index switch { 0 => r, 1 => g, 2 => b, 3 => a, _ => throw new IndexOutOfRangeException("Invalid Color index!") };
            set { switch (index) { case 0: r = value; break; case 1: g = value; break; case 2: b = value; break; case 3: a = value; break; default: throw new IndexOutOfRangeException("Invalid Color index!"); } }
        }

        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public float maxColorComponent => Math.Max(Math.Max(r, g), b);
        /// <summary>
        /// Returns the colour unchanged in this stub, where Unity converts each of r, g and b from
        /// gamma to linear space.
        /// </summary>
        public Color linear => this;

        public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);

        /// <summary>
        /// The hdr argument is ignored here, so the result is never clamped to 0..1, whereas Unity
        /// clamps it when hdr is false.
        /// </summary>
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            if (S <= 0f) return new Color(V, V, V);
            var h = Mathf.Repeat(H, 1f) * 6f;
            var i = (int)Math.Floor(h);
            var f = h - i;
            float p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
            return (i % 6) switch
            {
                0 => new Color(V, t, p),
                1 => new Color(q, V, p),
                2 => new Color(p, V, t),
                3 => new Color(p, q, V),
                4 => new Color(t, p, V),
                _ => new Color(V, p, q),
            };
        }

        public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        public static Color operator *(Color a, float b) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
        public static Color operator *(float b, Color a) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
        public static Color operator /(Color a, float b) => new Color(a.r / b, a.g / b, a.b / b, a.a / b);
        public static bool operator ==(Color lhs, Color rhs) => (Vector4)lhs == (Vector4)rhs;
        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);

        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        public string ToString(string format) => string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r.ToString(format), g.ToString(format), b.ToString(format), a.ToString(format));
    }

    [Serializable, JsonObject(MemberSerialization.Fields)]
    public struct Color32 : IEquatable<Color32>
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public byte this[int index]
        {
            get => index switch { 0 => r, 1 => g, 2 => b, 3 => a, _ => throw new IndexOutOfRangeException("Invalid Color32 index!") };
            set { switch (index) { case 0: r = value; break; case 1: g = value; break; case 2: b = value; break; case 3: a = value; break; default: throw new IndexOutOfRangeException("Invalid Color32 index!"); } }
        }

        private static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        /// <summary>
        /// Goes through Color and rounds each channel, where Unity interpolates the bytes directly
        /// and truncates, so a channel can come out one higher here.
        /// </summary>
        public static Color32 Lerp(Color32 a, Color32 b, float t) => Color.Lerp(a, b, t);
        public static Color32 LerpUnclamped(Color32 a, Color32 b, float t) => Color.LerpUnclamped(a, b, t);
        public bool Equals(Color32 other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object other) => other is Color32 c && Equals(c);
        public override int GetHashCode() => (r << 24) | (g << 16) | (b << 8) | a;
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class ColorUtility
    {
        private static readonly (string name, Color color)[] Named =
        {
            ("red", Color.red), ("cyan", Color.cyan), ("blue", Color.blue), ("darkblue", new Color(0f, 0f, 160f / 255f)),
            ("lightblue", new Color(173f / 255f, 216f / 255f, 230f / 255f)), ("purple", new Color(128f / 255f, 0f, 128f / 255f)),
            ("yellow", new Color(1f, 1f, 0f)), ("lime", Color.green), ("fuchsia", Color.magenta), ("white", Color.white),
            ("silver", new Color(192f / 255f, 192f / 255f, 192f / 255f)), ("grey", new Color(128f / 255f, 128f / 255f, 128f / 255f)),
            ("black", Color.black), ("orange", new Color(1f, 165f / 255f, 0f)), ("brown", new Color(165f / 255f, 42f / 255f, 42f / 255f)),
            ("maroon", new Color(128f / 255f, 0f, 0f)), ("green", new Color(0f, 128f / 255f, 0f)), ("olive", new Color(128f / 255f, 128f / 255f, 0f)),
            ("navy", new Color(0f, 0f, 128f / 255f)), ("teal", new Color(0f, 128f / 255f, 128f / 255f)), ("aqua", Color.cyan), ("magenta", Color.magenta),
        };

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#')
            {
                var named = Named.FirstOrDefault(n => n.name.Equals(htmlString, StringComparison.OrdinalIgnoreCase));
                if (named.name == null) return false;
                color = named.color;
                return true;
            }
            var hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }

    public enum GradientMode { Blend, Fixed, PerceptualBlend }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// The getter hands out the stored array itself, so editing an element changes this
        /// gradient, while Unity returns a fresh copy that must be assigned back.
        /// </summary>
        public GradientColorKey[] colorKeys { get => _colorKeys; set => _colorKeys = value.OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => _alphaKeys; set => _alphaKeys = value.OrderBy(k => k.time).ToArray(); }
        public GradientMode mode { get; set; }

        public Color Evaluate(float time)
        {
            var c = Sample(_colorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            var a = Sample(_alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))).ToArray(), time);
            return new Color(c.x, c.y, c.z, a.x);
        }

        private Vector4 Sample((float time, Vector4 value)[] keys, float t)
        {
            if (keys.Length == 0) return Vector4.one;
            if (t <= keys[0].time) return keys[0].value;
            for (var i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                {
                    // Any mode other than Fixed, PerceptualBlend included, gets a plain linear mix
                    // of the channels below, where Unity blends PerceptualBlend in a perceptual
                    // colour space.
                    if (mode == GradientMode.Fixed) return keys[i].value;
                    var span = keys[i].time - keys[i - 1].time;
                    return Vector4.Lerp(keys[i - 1].value, keys[i].value, span <= 0f ? 1f : (t - keys[i - 1].time) / span);
                }
            return keys[keys.Length - 1].value;
        }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent, inWeight, outWeight;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; inWeight = outWeight = 1f / 3f;
        }
    }

    // Hermite evaluation between keys, as the engine's curves without weighted tangents.
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] _keys;

        public AnimationCurve() { _keys = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { _keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }

        public Keyframe[] keys { get => _keys.ToArray(); set => _keys = value.OrderBy(k => k.time).ToArray(); }
        public int length => _keys.Length;
        public Keyframe this[int index] => _keys[index];

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        /// <summary>
        /// A key at a time that already has one is still added, and its index is returned, while
        /// Unity adds nothing and returns -1.
        /// </summary>
        public int AddKey(Keyframe key)
        {
            _keys = _keys.Append(key).OrderBy(k => k.time).ToArray();
            return Array.IndexOf(_keys, key);
        }

        public float Evaluate(float time)
        {
            if (_keys.Length == 0) return 0f;
            // Times before the first key or after the last always give that key's value, since
            // this stub has no preWrapMode or postWrapMode, while Unity also loops or ping-pongs
            // when they are set.
            if (_keys.Length == 1 || time <= _keys[0].time) return _keys[0].value;
            var last = _keys[_keys.Length - 1];
            if (time >= last.time) return last.value;
            for (var i = 1; i < _keys.Length; i++)
            {
                var k1 = _keys[i];
                if (time > k1.time) continue;
                var k0 = _keys[i - 1];
                var dt = k1.time - k0.time;
                if (dt <= 0f) return k1.value;
                var t = (time - k0.time) / dt;
                float t2 = t * t, t3 = t2 * t;
                return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt
                       + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
            }
            return last.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            var tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
    }
}
