// Stand-in for the Unity engine's rendering types (textures, sprites, materials, meshes, renderers, lights, cameras,
// canvases, animators, particle systems): written from the callers in this repository. Members only: they keep the
// values set on them and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }
    public enum LineAlignment { View, TransformZ, Local = 1 }
    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
    public enum AvatarIKHint { LeftKnee, RightKnee, LeftElbow, RightElbow }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>
        /// Always true; in Unity a texture is readable only where its import settings or the way it
        /// was made allow it.
        /// </summary>
        public bool isReadable => true;
    }

    // Pixels are kept (GetPixel/SetPixels/ReadPixels/LoadImage keep or size them); nothing is decoded or drawn.
    public class Texture2D : Texture
    {
        private Color32[] _pixels;
        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height; format = textureFormat;
            _pixels = new Color32[Math.Max(0, width * height)];
        }

        private static Texture2D Filled(Color c) { var t = new Texture2D(4, 4); t.SetPixels(Enumerable.Repeat(c, 16).ToArray()); return t; }

        /// <summary>
        /// A point outside the texture gives clear here; Unity clamps or repeats the coordinates by
        /// the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => In(x, y) ? _pixels[y * width + x] : Color.clear;
        public void SetPixel(int x, int y, Color color) { if (In(x, y)) _pixels[y * width + x] = color; }
        public Color[] GetPixels() => _pixels.Select(p => (Color)p).ToArray();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (var j = 0; j < blockHeight; j++) for (var i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public Color32[] GetPixels32() => _pixels.ToArray();
        public void SetPixels(Color[] colors) { for (var i = 0; i < Math.Min(colors.Length, _pixels.Length); i++) _pixels[i] = colors[i]; }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (var j = 0; j < blockHeight; j++) for (var i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// The data are ignored and the pixels stay as they were, unlike Unity, which fills the
        /// texture from them.
        /// </summary>
        public void LoadRawTextureData(byte[] data) { }
        public void LoadRawTextureData(IntPtr data, int size) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Reinitialize(int width, int height) { this.width = width; this.height = height; _pixels = new Color32[width * height]; return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height);
        public bool Resize(int width, int height) => Reinitialize(width, height);
        /// <summary>
        /// Nothing is copied: the pixels stay as they were, where Unity reads them from the active
        /// render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        private bool In(int x, int y) => x >= 0 && y >= 0 && x < width && y < height;
    }

    // Encoding and decoding of images is not stood in for: LoadImage answers false, Encode* answer empty arrays.
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => false;
        public static byte[] EncodeToJPG(this Texture2D tex) => new byte[0];
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => new byte[0];
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool Create() => true;
        public void Release() { }
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary keeps nothing, so none is reused,
        /// unlike Unity's pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public enum WebCamKind { WideAngle = 1, Telephoto, ColorAndDepth, UltraWideAngle }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
        public WebCamKind kind { get; internal set; }
    }

    // One camera is attached: a playing texture has the requested size (640 x 480 when none is asked) and a new
    // blank frame every frame.
    public class WebCamTexture : Texture
    {
        public WebCamTexture() { }
        public WebCamTexture(string deviceName) { this.deviceName = deviceName; }
        public WebCamTexture(int requestedWidth, int requestedHeight) { this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; }
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this(requestedWidth, requestedHeight) { this.requestedFPS = requestedFPS; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(requestedWidth, requestedHeight) { this.deviceName = deviceName; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this(requestedWidth, requestedHeight, requestedFPS) { this.deviceName = deviceName; }

        public static WebCamDevice[] devices => new[] { new WebCamDevice { name = "Webcam", isFrontFacing = true, kind = WebCamKind.WideAngle } };
        public string deviceName { get; set; }
        public float requestedFPS { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying { get; private set; }
        public bool didUpdateThisFrame => isPlaying;
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;
        public void Play()
        {
            width = requestedWidth > 0 ? requestedWidth : 640;
            height = requestedHeight > 0 ? requestedHeight : 480;
            isPlaying = true;
        }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// The frame has no pixels: GetPixel gives clear and GetPixels an empty array even after
        /// Play, where Unity gives width times height colors; GetPixels32 hands back the buffer it
        /// was given as it came.
        /// </summary>
        public Color GetPixel(int x, int y) => Color.clear;
        public Color[] GetPixels() => new Color[0];
        public Color32[] GetPixels32() => new Color32[0];
        public Color32[] GetPixels32(Color32[] colors) => colors ?? new Color32[0];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        /// <summary>
        /// No sprite mesh: packed is false and uv, vertices and triangles are empty, where Unity
        /// gives the sprite's generated geometry.
        /// </summary>
        public bool packed => false;
        public Vector2[] uv => new Vector2[0];
        public Vector2[] vertices => new Vector2[0];
        public ushort[] triangles => new ushort[0];

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        /// <summary>
        /// Any name gives a new shader, never null, and each call a different object; Unity gives
        /// null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) { if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1; return id; }
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalFloat(int nameID, float value) { }
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
        public bool isSupported => true;
        public int renderQueue { get; set; } = 2000;
    }

    // Keeps the properties set on it (by name or id) and gives them back.
    public class Material : Object
    {
        private readonly Dictionary<int, object> _props = new Dictionary<int, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            foreach (var p in source._props) _props[p.Key] = p.Value;
            foreach (var k in source._keywords) _keywords.Add(k);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        private T Get<T>(int id, T fallback) => _props.TryGetValue(id, out var v) && v is T t ? t : fallback;
        /// <summary>
        /// Every property counts as present, whatever the shader; Unity answers by the shader's
        /// properties.
        /// </summary>
        public bool HasProperty(string name) => true;
        public bool HasProperty(int nameID) => true;
        public void SetFloat(string name, float value) => _props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _props[nameID] = value;
        public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
        public float GetFloat(int nameID) => Get(nameID, 0f);
        public void SetInt(string name, int value) => _props[Shader.PropertyToID(name)] = value;
        public void SetInt(int nameID, int value) => _props[nameID] = value;
        public int GetInt(string name) => Get(Shader.PropertyToID(name), 0);
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetColor(string name, Color value) => _props[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _props[nameID] = value;
        public Color GetColor(string name) => Get(Shader.PropertyToID(name), Color.white);
        public Color GetColor(int nameID) => Get(nameID, Color.white);
        public void SetVector(string name, Vector4 value) => _props[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => _props[nameID] = value;
        public Vector4 GetVector(string name) => Get(Shader.PropertyToID(name), Vector4.zero);
        public Vector4 GetVector(int nameID) => Get(nameID, Vector4.zero);
        public void SetTexture(string name, Texture value) => _props[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => _props[nameID] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID, null);
        public void SetTextureOffset(string name, Vector2 value) => _props[Shader.PropertyToID(name + "_ST_offset")] = value;
        public void SetTextureOffset(int nameID, Vector2 value) => _props[-nameID] = value;
        public Vector2 GetTextureOffset(string name) => Get(Shader.PropertyToID(name + "_ST_offset"), Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => _props[Shader.PropertyToID(name + "_ST_scale")] = value;
        public void SetTextureScale(int nameID, Vector2 value) => _props[-nameID - 1000000] = value;
        public Vector2 GetTextureScale(string name) => Get(Shader.PropertyToID(name + "_ST_scale"), Vector2.one);
        public void SetFloatArray(string name, float[] values) => _props[Shader.PropertyToID(name)] = values;
        public void SetFloatArray(string name, List<float> values) => _props[Shader.PropertyToID(name)] = values.ToArray();
        public void SetVectorArray(string name, Vector4[] values) => _props[Shader.PropertyToID(name)] = values;
        public void SetVectorArray(string name, List<Vector4> values) => _props[Shader.PropertyToID(name)] = values.ToArray();
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public void SetKeyword(in Rendering.LocalKeyword keyword, bool value) { if (value) EnableKeyword(keyword.name); else DisableKeyword(keyword.name); }
    }

    public class MaterialPropertyBlock
    {
        private readonly Material _values = new Material((Shader)null);
        public void SetFloat(string name, float value) => _values.SetFloat(name, value);
        public void SetFloat(int nameID, float value) => _values.SetFloat(nameID, value);
        public void SetColor(string name, Color value) => _values.SetColor(name, value);
        public void SetColor(int nameID, Color value) => _values.SetColor(nameID, value);
        public void SetVector(string name, Vector4 value) => _values.SetVector(name, value);
        public void SetVector(int nameID, Vector4 value) => _values.SetVector(nameID, value);
        public void SetTexture(string name, Texture value) => _values.SetTexture(name, value);
        public float GetFloat(string name) => _values.GetFloat(name);
        public Color GetColor(string name) => _values.GetColor(name);
        /// <summary>
        /// Clear keeps the values and isEmpty stays false, unlike Unity, where Clear empties the
        /// block and isEmpty is true for a block with no values.
        /// </summary>
        public void Clear() { }
        public bool isEmpty => false;
    }

    public class Mesh : Object
    {
        public Mesh() { }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int[] triangles { get; set; } = new int[0];
        public int subMeshCount { get; set; } = 1;
        public Bounds bounds { get; set; }
        public bool isReadable => true;
        /// <summary>
        /// Tangents, uv2 and colors32 survive this, unlike Unity's Clear, which drops all vertex
        /// data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; }
        public void Clear(bool keepVertexLayout) => Clear();
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
        /// <summary>
        /// Every channel other than 0 writes uv2; in Unity channels 1 to 7 are separate sets (uv2
        /// to uv8).
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
        public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
        /// <summary>
        /// The submesh index is ignored: each call replaces the one triangle array, where Unity
        /// keeps one per submesh.
        /// </summary>
        public void SetTriangles(List<int> tris, int submesh) => triangles = tris.ToArray();
        public void SetTriangles(int[] tris, int submesh) => triangles = tris.ToArray();
        /// <summary>
        /// The topology is ignored too, so the indices are kept as if they were triangles.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => triangles = indices.ToArray();
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) => triangles = indices.ToArray();
        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true);

        // Appends the vertices (moved by each instance's matrix when useMatrices) and the re-based triangles.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData = false)
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            // Only positions, the first uv set and triangles are merged; normals, colors, tangents
            // and subMeshIndex are dropped, and without merging the submesh count is the number of
            // instances, unlike Unity, which carries these over.
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                var m = c.transform;
                var offset = verts.Count;
                verts.AddRange(useMatrices ? c.mesh.vertices.Select(v => m.MultiplyPoint3x4(v)) : c.mesh.vertices);
                uvs.AddRange(c.mesh.uv.Length == c.mesh.vertices.Length ? c.mesh.uv : new Vector2[c.mesh.vertices.Length]);
                tris.AddRange(c.mesh.triangles.Select(i => i + offset));
            }
            vertices = verts.ToArray();
            uv = uvs.ToArray();
            triangles = tris.ToArray();
            subMeshCount = mergeSubMeshes ? 1 : combine.Length;
            RecalculateBounds();
        }

        /// <summary>
        /// Normals are left as they are; Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class MeshFilter : Component
    {
        private Mesh _mesh;
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => _mesh ??= sharedMesh ?? new Mesh(); set => _mesh = value; }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        /// <summary>
        /// An empty box at the object's position, whatever is drawn, where Unity gives the
        /// world-space box of what the renderer draws.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Material sharedMaterial { get => _materials.Length > 0 ? _materials[0] : null; set => _materials = value == null ? new Material[0] : new[] { value }; }
        /// <summary>
        /// Gives the shared material itself, not a copy: a change made through it reaches every
        /// renderer holding that material, unlike Unity, which copies the shared material for this
        /// renderer on first access.
        /// </summary>
        public Material material
        {
            get
            {
                if (_materials.Length == 0) _materials = new[] { new Material((Shader)null) };
                return _materials[0];
            }
            set => sharedMaterial = value;
        }
        public Material[] sharedMaterials { get => _materials.ToArray(); set => _materials = value?.ToArray() ?? new Material[0]; }
        /// <summary>
        /// Gives the same material objects, not per-renderer copies as Unity does.
        /// </summary>
        public Material[] materials { get => _materials.ToArray(); set => _materials = value?.ToArray() ?? new Material[0]; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// Property blocks are neither filled nor applied: the block given stays as it was and set
        /// values are dropped, unlike Unity.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties) { }
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public Vector2 size { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, Math.Max(0, value)); }
        [Obsolete] public int numPositions { get => positionCount; set => positionCount = value; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public LineAlignment alignment { get; set; }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        /// <summary>
        /// Always 0; no points are recorded as the object moves.
        /// </summary>
        public int positionCount => 0;
        public void Clear() { }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        [Obsolete] public int refreshRate { get => (int)Math.Round(refreshRateRatio.value); set => refreshRateRatio = new RefreshRate { numerator = (uint)value, denominator = 1 }; }
        public RefreshRate refreshRateRatio { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio.value}Hz";
    }

    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public sealed class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera current => main;
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        /// <summary>
        /// The setter is ignored and the size is always the whole screen, where Unity's follows the
        /// viewport rect and the target texture.
        /// </summary>
        public Rect pixelRect { get => new Rect(0f, 0f, pixelWidth, pixelHeight); set { } }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Vector3 velocity => Vector3.zero;

        // Pinhole projection from the camera's transform, field of view and the stand-in screen size.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            if (orthographic)
                return new Vector3((local.x / (orthographicSize * aspect) + 1f) * 0.5f * pixelWidth, (local.y / orthographicSize + 1f) * 0.5f * pixelHeight, local.z);
            var f = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            var x = local.x * f / (aspect * z);
            var y = local.y * f / z;
            return new Vector3((x + 1f) * 0.5f * pixelWidth, (y + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) => WorldToScreenPoint(position);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var s = WorldToScreenPoint(position);
            return new Vector3(s.x / Math.Max(1, pixelWidth), s.y / Math.Max(1, pixelHeight), s.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Math.Max(1, pixelWidth), position.y / Math.Max(1, pixelHeight), position.z);

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var z = position.z;
            if (orthographic)
                return transform.TransformPoint(new Vector3((position.x * 2f - 1f) * orthographicSize * aspect, (position.y * 2f - 1f) * orthographicSize, z));
            var t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return transform.TransformPoint(new Vector3((position.x * 2f - 1f) * t * aspect * z, (position.y * 2f - 1f) * t * z, z));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var far = ViewportToWorldPoint(new Vector3(pos.x / Math.Max(1, pixelWidth), pos.y / Math.Max(1, pixelHeight), 1f));
            var origin = orthographic ? ViewportToWorldPoint(new Vector3(pos.x / Math.Max(1, pixelWidth), pos.y / Math.Max(1, pixelHeight), nearClipPlane)) : transform.position;
            return new Ray(origin, far - (orthographic ? origin - transform.forward : origin));
        }

        public Ray ScreenPointToRay(Vector3 pos, MonoOrStereoscopicEye eye) => ScreenPointToRay(pos);
        public void Render() { }
        /// <summary>
        /// Copies nothing, unlike Unity, which takes over the other camera's settings.
        /// </summary>
        public void CopyFrom(Camera other) { }
    }

    public sealed class Canvas : Behaviour
    {
        public static event Action willRenderCanvases;
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
        public int renderOrder => sortingOrder;
        public int targetDisplay { get; set; }
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;
        private float _alpha = 1f;
        public void SetColor(Color color) => _color = color;
        public Color GetColor() => _color;
        public void SetAlpha(float alpha) => _alpha = alpha;
        public float GetAlpha() => _alpha;
        public void Clear() { }
        public void SetTexture(Texture texture) { }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize => 16;
        public bool dynamic => true;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name] { get => _overrides.TryGetValue(name, out var c) ? c : null; set => _overrides[name] = value; }
        public AnimationClip this[AnimationClip clip] { get => clip == null ? null : this[clip.name]; set { if (clip != null) this[clip.name] = value; } }
    }

    public class Motion : Object
    {
        /// <summary>
        /// Never looping, whatever the clip's settings; Unity reports whether the motion loops.
        /// </summary>
        public bool isLooping => false;
    }

    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int Hash;
        internal float Time, Length;
        public bool IsName(string name) => Hash == Animator.StringToHash(name);
        public int nameHash => Hash;
        public float normalizedTime => Length > 0f ? Time / Length : 1f;
        public float length => Length;
        public float speed => 1f;
        public bool loop => false;
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public struct HumanBone
    {
        public string boneName { get; set; }
        public string humanName { get; set; }
        public HumanLimit limit;
    }

    public struct HumanLimit
    {
        public Vector3 min { get; set; }
        public Vector3 max { get; set; }
        public Vector3 center { get; set; }
    }

    public struct SkeletonBone
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
        public float upperArmTwist, lowerArmTwist, upperLegTwist, lowerLegTwist, armStretch, legStretch, feetSpacing;
    }

    // Its bone mapping is what the host or a test sets (humanDescription); an avatar made in code maps no bones.
    public class Avatar : Object
    {
        /// <summary>
        /// Every avatar counts as humanoid, a generic one too, unlike Unity.
        /// </summary>
        public bool isHuman => true;
        public HumanDescription humanDescription { get; set; } = new HumanDescription { human = new HumanBone[0], skeleton = new SkeletonBone[0] };
    }

    // Keeps parameters and the state asked for by Play/CrossFade; plays no animation (states report finished).
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> _params = new Dictionary<int, object>();
        private readonly Dictionary<int, int> _layerStates = new Dictionary<int, int>();
        private readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                var h = (int)2166136261;
                foreach (var c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        /// <summary>
        /// Any avatar counts, where Unity also needs the avatar to be a valid humanoid.
        /// </summary>
        public bool isHuman => avatar != null;
        /// <summary>
        /// Always empty, even after parameters are set, where Unity lists the controller's
        /// parameters.
        /// </summary>
        public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        public Vector3 velocity => Vector3.zero;

        private T Get<T>(int id) => _params.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(string name, float value) => _params[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => _params[id] = value;
        /// <summary>
        /// The value is taken at once; Unity eases toward it over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => _params[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => _params[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetBool(string name, bool value) => _params[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => _params[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        /// <summary>
        /// Stays set until ResetTrigger or Rebind, since no transition consumes it, unlike Unity.
        /// </summary>
        public void SetTrigger(string name) => _params[StringToHash(name)] = true;
        public void SetTrigger(int id) => _params[id] = true;
        public void ResetTrigger(string name) => _params[StringToHash(name)] = false;
        public void ResetTrigger(int id) => _params[id] = false;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        /// <summary>
        /// Any hash is taken as the current state and normalizedTime is dropped, and a negative
        /// layer is stored as layer 0; Unity warns and keeps its state when the controller has no
        /// such state.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) => _layerStates[Math.Max(0, layer)] = stateNameHash;
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName, layer);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) => Play(stateHashName, layer);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateName, layer);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateHashName, layer);
        public void Rebind() { _params.Clear(); _layerStates.Clear(); }
        public void Update(float deltaTime) { }

        /// <summary>
        /// A layer that no Play or CrossFade has named reports a name hash of 0.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { Hash = _layerStates.TryGetValue(layerIndex, out var h) ? h : 0, Time = 1f, Length = 1f };
        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { }
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { }
        public void SetLookAtWeight(float weight) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { }
    }

    public struct MatchTargetWeightMask
    {
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight) { this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight; }
        public Vector3 positionXYZWeight { get; set; }
        public float rotationWeight { get; set; }
    }

    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        /// <summary>
        /// Nothing plays: Play answers true, isPlaying and IsPlaying stay false, and enumeration
        /// yields no states, where Unity's yields one AnimationState per clip.
        /// </summary>
        public bool isPlaying => false;
        public bool Play() => true;
        public bool Play(string animation) => true;
        public void Stop() { }
        public void Stop(string name) { }
        public bool IsPlaying(string name) => false;
        public void CrossFade(string animation, float fadeLength = 0.3f) { }
        public System.Collections.IEnumerator GetEnumerator() => new object[0].GetEnumerator();
    }

    // Keeps its modules' values and the play state; emits nothing (particleCount stays 0).
    public sealed class ParticleSystem : Component
    {
        private bool _playing, _paused;
        private readonly MainModule _main = new MainModule();

        public bool isPlaying => _playing;
        public bool isStopped => !_playing && !_paused;
        public int particleCount => 0;
        public float time { get; set; }
        public MainModule main => _main;
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public NoiseModule noise { get; } = new NoiseModule();

        private IEnumerable<ParticleSystem> WithChildren(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in WithChildren(withChildren)) { p._playing = true; p._paused = false; } }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in WithChildren(withChildren)) { p._playing = false; p._paused = true; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { foreach (var p in WithChildren(withChildren)) { p._playing = false; p._paused = false; } }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { }
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
        /// <summary>
        /// withChildren is ignored and only this system's play state counts, where Unity also
        /// checks children and live particles.
        /// </summary>
        public bool IsAlive() => _playing;
        public bool IsAlive(bool withChildren) => _playing;
        public int GetParticles(Particle[] particles) => 0;
        public int GetParticles(Particle[] particles, int size) => 0;
        public void SetParticles(Particle[] particles) { }
        public void SetParticles(Particle[] particles, int size) { }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this() { this.constant = constantMin = constantMax = constant; mode = ParticleSystemCurveMode.Constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { constantMin = min; constantMax = max; constant = max; mode = ParticleSystemCurveMode.TwoConstants; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { curveMultiplier = multiplier; this.curve = curve; mode = ParticleSystemCurveMode.Curve; }
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public float Evaluate(float time) => mode == ParticleSystemCurveMode.Curve && curve != null ? curve.Evaluate(time) * curveMultiplier : constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { this.color = colorMin = colorMax = color; mode = ParticleSystemGradientMode.Color; }
            public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; color = max; mode = ParticleSystemGradientMode.TwoColors; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; mode = ParticleSystemGradientMode.Gradient; }
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public Color Evaluate(float time) => gradient != null ? gradient.Evaluate(time) : color;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public Burst(float time, short count) : this() { this.time = time; this.count = count; cycleCount = 1; }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; cycleCount = 1; }
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public int cycleCount { get; set; }
            public float probability { get; set; }
        }

        // Modules are classes here so that writes through the property (ps.main.duration = …) are kept.
        public sealed class MainModule
        {
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public MinMaxCurve startDelay { get; set; }
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxGradient startColor { get; set; } = Color.white;
            public bool playOnAwake { get; set; } = true;
        }

        public sealed class EmissionModule
        {
            private Burst[] _bursts = new Burst[0];
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
        }

        public sealed class ShapeModule
        {
            public bool enabled { get; set; } = true;
            public float radius { get; set; } = 1f;
            public float angle { get; set; } = 25f;
            public float arc { get; set; } = 360f;
            public Vector3 position { get; set; }
            public Vector3 rotation { get; set; }
            public Vector3 scale { get; set; } = Vector3.one;
            public Mesh mesh { get; set; }
        }

        public sealed class ColorOverLifetimeModule { public bool enabled { get; set; } public MinMaxGradient color { get; set; } = Color.white; }
        public sealed class NoiseModule { public bool enabled { get; set; } public MinMaxCurve strength { get; set; } = 1f; public float frequency { get; set; } = 0.5f; }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
        public Vector3 pivot { get; set; }
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f);
        public static Material skybox { get; set; }
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        private static readonly string[] Levels = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int _level = 3;
        public static string[] names => Levels.ToArray();
        /// <summary>
        /// The level is clamped to these six fixed names; Unity's names and their count come from
        /// the project's quality settings.
        /// </summary>
        public static void SetQualityLevel(int index) => _level = Mathf.Clamp(index, 0, Levels.Length - 1);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => SetQualityLevel(index);
        public static int vSyncCount { get; set; } // 0: the project's quality settings turn vSync off (TargetFramerateSetter asserts it)
        public static int antiAliasing { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1f;
        public static RenderPipelineAsset renderPipeline { get; set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Blits and copies change nothing: the destination keeps its contents, unlike Unity.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void CopyTexture(Texture src, Texture dst) { }
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
    }

    // Screenshots are not stood in for: nothing is written.
    public static class ScreenCapture
    {
        public enum StereoScreenCaptureMode { LeftEye = 1, RightEye, BothEyes, MotionVectors }
        public static void CaptureScreenshot(string filename) { }
        public static void CaptureScreenshot(string filename, int superSize) { }
        /// <summary>
        /// A blank texture the size of the screen, not a capture of what is shown.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height);
        public static Texture2D CaptureScreenshotAsTexture(int superSize) => new Texture2D(Screen.width, Screen.height);
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Flush() { }
        public const int TRIANGLES = 4, QUADS = 7;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh, Vector3 position = default, Quaternion rotation = default, Vector3 scale = default) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling, Color tint) { }
    }

    public struct LOD
    {
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; fadeTransitionWidth = 0f; }
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        private LOD[] _lods = new LOD[0];
        public bool enabled { get; set; } = true;
        public float size { get; set; } = 1f;
        public void RecalculateBounds() { }
    }

    public sealed class Skybox : Behaviour
    {
        public Material material { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class BillboardRenderer : Renderer { }
}
