// Stands in for UnityEngine's rendering types as plain holders (no drawing): Renderer family, Material, Shader, Texture*, Sprite,
// Mesh (keeps its data and computes bounds), MeshFilter, Camera (real projection math), Light, TextMesh, Font, ParticleSystem, Graphics/GL.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        /// <summary>
        /// Always gives a new shader carrying the requested name, so a name that matches no shader
        /// still yields a shader in this stub, unlike Unity, which returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        /// <summary>
        /// Numbers names from 1 in the order they are first asked for, so an id depends on call
        /// order in this stub rather than on the engine's own property table.
        /// </summary>
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1; return id; }
        internal static string IdName(int id) => ids.FirstOrDefault(kv => kv.Value == id).Key ?? id.ToString();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static void SetGlobalFloat(int id, float value) => globals[IdName(id)] = value;
        public static void SetGlobalColor(string name, Color value) => globals[name] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
        public static void SetGlobalTexture(int id, Texture value) => globals[IdName(id)] = value;
        public static void SetGlobalInt(string name, int value) => globals[name] = value;
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals[name] = value;
        public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out var v) && v is float f ? f : 0f;
        /// <summary>
        /// Empty body: the global keyword is not recorded and nothing can read it back, unlike
        /// Unity, which turns it on for every shader.
        /// </summary>
        public static void EnableKeyword(string k) { }
        public static void DisableKeyword(string k) { }
        /// <summary>
        /// Always true here, whatever the shader is, unlike Unity, which reports whether the shader
        /// can run on the current hardware.
        /// </summary>
        public bool isSupported => true;
        public int renderQueue { get; set; } = 2000;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { if (source != null) { shader = source.shader; foreach (var kv in source.props) props[kv.Key] = kv.Value; foreach (var k in source.keywords) keywords.Add(k); renderQueue = source.renderQueue; name = source.name; } }
        internal Material() { }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public bool enableInstancing { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); if (value != null) foreach (var k in value) keywords.Add(k); } }
        static string N(int id) => Shader.IdName(id);
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        public void SetColor(string n, Color v) => props[n] = v;
        public void SetColor(int id, Color v) => props[N(id)] = v;
        public Color GetColor(string n) => Get(n, n == "_Color" ? Color.white : Color.clear);
        public Color GetColor(int id) => GetColor(N(id));
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetFloat(int id, float v) => props[N(id)] = v;
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(N(id));
        public void SetInt(string n, int v) => props[n] = (float)v;
        public void SetInt(int id, int v) => props[N(id)] = (float)v;
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public void SetVector(int id, Vector4 v) => props[N(id)] = v;
        public Vector4 GetVector(string n) => Get(n, Vector4.zero);
        public Vector4 GetVector(int id) => GetVector(N(id));
        public void SetTexture(string n, Texture v) => props[n] = v;
        public void SetTexture(int id, Texture v) => props[N(id)] = v;
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public Texture GetTexture(int id) => GetTexture(N(id));
        public void SetTextureOffset(string n, Vector2 v) => props[n + "_ST_offset"] = v;
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string n, Vector2 v) => props[n + "_ST_scale"] = v;
        public Vector2 GetTextureScale(string n) => Get(n + "_ST_scale", Vector2.one);
        public void SetMatrix(string n, Matrix4x4 v) => props[n] = v;
        public void SetFloatArray(string n, float[] v) => props[n] = v;
        public void SetFloatArray(string n, List<float> v) => props[n] = v.ToArray();
        public void SetVectorArray(string n, Vector4[] v) => props[n] = v;
        public void SetVectorArray(string n, List<Vector4> v) => props[n] = v.ToArray();
        public void SetColorArray(string n, Color[] v) => props[n] = v;
        /// <summary>
        /// Answers from what has been set on this material plus two fixed names, not from the
        /// shader's declared properties as Unity does, so an unset property the shader declares
        /// reads as missing.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n) || n == "_Color" || n == "_MainTex";
        public bool HasProperty(int id) => HasProperty(N(id));
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.props) props[kv.Key] = kv.Value; }
        /// <summary>
        /// Empty body: no pass is activated for immediate drawing, unlike Unity.
        /// </summary>
        public void SetPass(int pass) { }
        public void SetOverrideTag(string tag, string value) { }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public void SetColor(string n, Color v) => props[n] = v;
        public void SetColor(int id, Color v) => props[Shader.IdName(id)] = v;
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetFloat(int id, float v) => props[Shader.IdName(id)] = v;
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public void SetVector(int id, Vector4 v) => props[Shader.IdName(id)] = v;
        public void SetTexture(string n, Texture v) => props[n] = v;
        public void SetTexture(int id, Texture v) => props[Shader.IdName(id)] = v;
        public void SetFloatArray(string n, float[] v) => props[n] = v;
        public void SetVectorArray(string n, Vector4[] v) => props[n] = v;
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Color c ? c : Color.clear;
        public float GetFloat(string n) => props.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public Vector4 GetVector(string n) => props.TryGetValue(n, out var v) && v is Vector4 f ? f : Vector4.zero;
        public bool isEmpty => props.Count == 0;
        public void Clear() => props.Clear();
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 4;
        public virtual int height { get; set; } = 4;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(1f / width, 1f / height);
        /// <summary>
        /// Always zero, unlike Unity, which returns the graphics API's handle for the texture.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
    }
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; this.format = format; pixels = new Color[Math.Max(0, width * height)]; }
        /// <summary>
        /// The linear flag is dropped, and no constructor here builds mip levels, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }
        internal Texture2D() : this(4, 4) { }
        public TextureFormat format { get; private set; }
        public static Texture2D whiteTexture => Fill(Color.white);
        public static Texture2D blackTexture => Fill(Color.black);
        static Texture2D Fill(Color c) { var t = new Texture2D(4, 4); for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c; return t; }
        /// <summary>
        /// Out-of-range coordinates always clamp to the edge here, whatever wrapMode says, while
        /// Unity repeats or clamps according to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); return pixels.Length == 0 ? Color.clear : pixels[y * width + x]; }
        /// <summary>
        /// Samples the nearest texel without blending neighbours, unlike Unity, which filters
        /// bilinearly between the four surrounding texels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * width), (int)(v * height));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color[] GetPixels(int x, int y, int w, int h) { var r = new Color[w * h]; for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = GetPixel(x + i, y + j); return r; }
        public Color32[] GetPixels32() => pixels.Select(p => (Color32)p).ToArray();
        public void SetPixels(Color[] colors) { if (colors != null) Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public void SetPixels(int x, int y, int w, int h, Color[] colors) { for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]); }
        public void SetPixels32(Color32[] colors) { if (colors != null) for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }
        /// <summary>
        /// Empty body: nothing is copied from the active render target, so the pixels stay as they
        /// were, unlike Unity.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        /// <summary>
        /// Gives an empty array rather than encoded image bytes as Unity does; EncodeToJPG below
        /// does the same.
        /// </summary>
        public byte[] EncodeToPNG() => new byte[0];
        public byte[] EncodeToJPG() => new byte[0];
        /// <summary>
        /// Returns true without decoding the data or changing size or pixels, unlike Unity, which
        /// replaces the texture with the decoded image.
        /// </summary>
        public bool LoadImage(byte[] data) => true;
        public void LoadRawTextureData(byte[] data) { }
        public byte[] GetRawTextureData() => new byte[0];
    }
    public class Cubemap : Texture { }
    public class Texture3D : Texture { }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        internal RenderTexture() : this(256, 256, 24) { }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool enableRandomWrite { get; set; }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
        public bool IsCreated() => true;
        public void DiscardContents() { }
        /// <summary>
        /// Always makes a new texture and ReleaseTemporary below does nothing, unlike Unity, which
        /// reuses released textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depth) => new RenderTexture(width, height, depth);
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) => new RenderTexture(width, height, depth, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }
    public enum SpriteMeshType { FullRect, Tight }
    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public Rect textureRect => rect;
        /// <summary>As Unity's: the pivot in pixels from the rect's corner (Create takes it normalized).</summary>
        public Vector2 pivot { get; internal set; }
        public float pixelsPerUnit { get; internal set; } = 100f;
        public Vector4 border { get; internal set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        /// <summary>The corners of the rect on the texture, in texture space (the stand-in's sprites are full rects).</summary>
        public Vector2[] uv
        {
            get
            {
                float w = texture != null && texture.width > 0 ? texture.width : 1f, h = texture != null && texture.height > 0 ? texture.height : 1f;
                return new[] { new Vector2(rect.xMin / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMin / h), new Vector2(rect.xMin / w, rect.yMin / h) };
            }
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) { var s = Create(texture, rect, pivot, pixelsPerUnit); s.border = border; return s; }
        /// <summary>A blank sprite as an imported one is: a texture of its own, the whole texture as its rect, the pivot in the middle.</summary>
        internal void Blank()
        {
            texture = new Texture2D { name = name };
            rect = new Rect(0, 0, texture.width, texture.height);
            pivot = rect.size * 0.5f;
        }
    }
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize { get; set; } = 16;
        public bool dynamic => true;
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
        /// <summary>
        /// Every character gets a fixed advance of 10 and zero glyph size, and the size and style
        /// overloads below ignore those arguments, unlike Unity, which reports the glyph's real
        /// metrics.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info) { info = new CharacterInfo { index = ch, advance = 10 }; return true; }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) => GetCharacterInfo(ch, out info);
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style) => GetCharacterInfo(ch, out info);
        /// <summary>
        /// Always true in this stub, unlike Unity, which checks the font's character set.
        /// </summary>
        public bool HasCharacter(char c) => true;
        public static event Action<Font> textureRebuilt;
    }
    public struct CharacterInfo { public int index; public int advance; public int glyphWidth; public int glyphHeight; public int size; public FontStyle style; public Vector2 uvBottomLeft, uvBottomRight, uvTopLeft, uvTopRight; public int minX, maxX, minY, maxY; }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        [NonSerialized] internal int m_Version; internal static int s_Version;   // bumped when the geometry or bounds change (mesh colliders follow)
        void Touch() { m_Version++; s_Version++; }
        Bounds m_Bounds;
        readonly List<int[]> m_Sub = new List<int[]> { new int[0] };
        readonly List<MeshTopology> m_Topo = new List<MeshTopology> { MeshTopology.Triangles };
        public Mesh() { }
        internal Vector3[] RawVertices => m_Vertices;   // the physics reads these without copies
        internal List<int[]> RawSub => m_Sub;
        internal List<MeshTopology> RawTopo => m_Topo;
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); Touch(); } }
        public int vertexCount => m_Vertices.Length;
        /// <summary>
        /// These arrays are stored and returned by reference with no length check, so writing into
        /// a returned array changes the mesh, unlike Unity, which copies on get and set.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get => colors.Select(c => (Color32)c).ToArray(); set => colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector2[] uv4 { get; set; } = new Vector2[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get => m_Bounds; set { m_Bounds = value; Touch(); } }
        public UnityEngine.Rendering.IndexFormat indexFormat { get; set; }
        /// <summary>
        /// Always true here; in Unity a mesh can be marked non-readable, for example by
        /// UploadMeshData(true), which this stub ignores.
        /// </summary>
        public bool isReadable => true;
        public int[] triangles { get => m_Sub.SelectMany(s => s).ToArray(); set { m_Sub.Clear(); m_Sub.Add((int[])(value ?? new int[0]).Clone()); m_Topo.Clear(); m_Topo.Add(MeshTopology.Triangles); RecalculateBounds(); } }   // as Unity: assigning triangles recalculates the bounds
        public int subMeshCount
        {
            get => m_Sub.Count;
            set { while (m_Sub.Count < value) { m_Sub.Add(new int[0]); m_Topo.Add(MeshTopology.Triangles); } while (m_Sub.Count > Math.Max(1, value)) { m_Sub.RemoveAt(m_Sub.Count - 1); m_Topo.RemoveAt(m_Topo.Count - 1); } Touch(); }
        }
        public int[] GetTriangles(int submesh) => (int[])m_Sub[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public MeshTopology GetTopology(int submesh) => m_Topo[submesh];
        public void SetTriangles(int[] tris, int submesh) => SetTriangles(tris, submesh, true);
        /// <summary>
        /// Indices are not checked against vertexCount here, unlike Unity, which rejects triangles
        /// that reference vertices outside the mesh.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds) { subMeshCount = Math.Max(subMeshCount, submesh + 1); m_Sub[submesh] = (int[])tris.Clone(); m_Topo[submesh] = MeshTopology.Triangles; if (calculateBounds) RecalculateBounds(); else Touch(); }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh, true);
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds) => SetTriangles(tris.ToArray(), submesh, calculateBounds);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) { subMeshCount = Math.Max(subMeshCount, submesh + 1); m_Sub[submesh] = (int[])indices.Clone(); m_Topo[submesh] = topology; if (calculateBounds) RecalculateBounds(); else Touch(); }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void GetVertices(List<Vector3> v) { v.Clear(); v.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void GetNormals(List<Vector3> v) { v.Clear(); v.AddRange(normals); }
        public void SetTangents(List<Vector4> v) => tangents = v.ToArray();
        public void SetColors(List<Color> v) => colors = v.ToArray();
        public void SetColors(List<Color32> v) => colors32 = v.ToArray();
        public void GetColors(List<Color> v) { v.Clear(); v.AddRange(colors); }
        public void SetUVs(int channel, List<Vector2> v) { var a = v.ToArray(); switch (channel) { case 0: uv = a; break; case 1: uv2 = a; break; case 2: uv3 = a; break; default: uv4 = a; break; } }
        public void SetUVs(int channel, Vector2[] v) => SetUVs(channel, v.ToList());
        public void SetUVs(int channel, List<Vector4> v) => SetUVs(channel, v.Select(x => (Vector2)x).ToList());
        public void SetUVs(int channel, List<Vector3> v) => SetUVs(channel, v.Select(x => (Vector2)x).ToList());
        public void GetUVs(int channel, List<Vector2> v) { v.Clear(); v.AddRange(channel == 0 ? uv : channel == 1 ? uv2 : channel == 2 ? uv3 : uv4); }
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; colors = new Color[0]; uv = uv2 = uv3 = uv4 = new Vector2[0];
            m_Sub.Clear(); m_Sub.Add(new int[0]); m_Topo.Clear(); m_Topo.Add(MeshTopology.Triangles); bounds = default;
            Touch();
        }
        internal void CopyFrom(Mesh o)
        {
            m_Vertices = (Vector3[])o.m_Vertices.Clone(); normals = (Vector3[])o.normals.Clone(); tangents = (Vector4[])o.tangents.Clone(); colors = (Color[])o.colors.Clone();
            uv = (Vector2[])o.uv.Clone(); uv2 = (Vector2[])o.uv2.Clone(); uv3 = (Vector2[])o.uv3.Clone(); uv4 = (Vector2[])o.uv4.Clone(); bounds = o.bounds;
            m_Sub.Clear(); m_Sub.AddRange(o.m_Sub.Select(x => (int[])x.Clone())); m_Topo.Clear(); m_Topo.AddRange(o.m_Topo);
            Touch();
        }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
            foreach (var v in m_Vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            var b = new Bounds(); b.SetMinMax(mn, mx); bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var sub in m_Sub)
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                    if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                    var fn = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += fn; n[b] += fn; n[c] += fn;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
        /// <summary>
        /// Fills zero tangents, unlike Unity, which computes them from the positions, normals and
        /// uv.
        /// </summary>
        public void RecalculateTangents() { tangents = new Vector4[m_Vertices.Length]; }
        public void Optimize() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true);
        /// <summary>
        /// Carries only positions, normals, colors and the first uv set; tangents, uv2 to uv4, bone
        /// weights and bind poses of the sources are dropped, unlike Unity.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var verts = new List<Vector3>(); var subs = new List<List<int>>(); var cols = new List<Color>(); var uvs = new List<Vector2>(); var nors = new List<Vector3>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                int baseIndex = verts.Count;
                var m = useMatrices ? ci.transform : Matrix4x4.identity;
                verts.AddRange(ci.mesh.m_Vertices.Select(v => m.MultiplyPoint3x4(v)));
                var cn = ci.mesh.normals; nors.AddRange(cn.Length == ci.mesh.vertexCount ? cn.Select(v => m.MultiplyVector(v).normalized) : Enumerable.Repeat(Vector3.up, ci.mesh.vertexCount));
                var cc = ci.mesh.colors; cols.AddRange(cc.Length == ci.mesh.vertexCount ? cc : Enumerable.Repeat(Color.white, ci.mesh.vertexCount));
                var cu = ci.mesh.uv; uvs.AddRange(cu.Length == ci.mesh.vertexCount ? cu : Enumerable.Repeat(Vector2.zero, ci.mesh.vertexCount));
                var tris = ci.mesh.GetTriangles(Math.Min(ci.subMeshIndex, ci.mesh.subMeshCount - 1)).Select(i => i + baseIndex);
                if (mergeSubMeshes) { if (subs.Count == 0) subs.Add(new List<int>()); subs[0].AddRange(tris); }
                else subs.Add(tris.ToList());
            }
            Clear();
            m_Vertices = verts.ToArray(); normals = nors.ToArray(); colors = cols.ToArray(); uv = uvs.ToArray(); Touch();
            subMeshCount = Math.Max(1, subs.Count);
            for (int i = 0; i < subs.Count; i++) m_Sub[i] = subs[i].ToArray();
            RecalculateBounds();
        }
    }
    public struct CombineInstance { public Mesh mesh { get; set; } public int subMeshIndex { get; set; } public Matrix4x4 transform { get; set; } }
    public struct BoneWeight { public int boneIndex0, boneIndex1, boneIndex2, boneIndex3; public float weight0, weight1, weight2, weight3; }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; Mesh.s_Version++; } }   // mesh colliders on this object follow
        public Mesh mesh { get { if (m_Mesh == null) { m_Mesh = new Mesh(); Mesh.s_Version++; } return m_Mesh; } set { m_Mesh = value; Mesh.s_Version++; } }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        [NonSerialized] bool[] m_Owned = new bool[0];   // slots holding this renderer's own instance (made by .material/.materials)
        public bool enabled { get; set; } = true;
        public bool isVisible => UnityEngine.StandIn.Visibility.IsVisible(this) || (enabled && gameObject.activeInHierarchy && UnityEngine.StandIn.Visibility.Seen(this, Camera.allCameras));
        void SetShared(Material[] mats) { m_Materials = (Material[])(mats ?? new Material[0]).Clone(); m_Owned = new bool[m_Materials.Length]; }
        Material Own(int i)
        {
            if (m_Owned.Length != m_Materials.Length) Array.Resize(ref m_Owned, m_Materials.Length);
            if (!m_Owned[i])
            {
                var src = m_Materials[i];
                m_Materials[i] = src != null ? new Material(src) { name = src.name + " (Instance)" } : new Material((Shader)null) { name = "Default-Material (Instance)" };
                m_Owned[i] = true;
            }
            return m_Materials[i];
        }
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { if (m_Materials.Length == 0) SetShared(new Material[1]); m_Materials[0] = value; if (m_Owned.Length > 0) m_Owned[0] = false; } }
        /// <summary>As in Unity, the first read makes this renderer its own copy of the shared material.</summary>
        public Material material { get { if (m_Materials.Length == 0) SetShared(new Material[1]); return Own(0); } set { sharedMaterial = value; if (m_Owned.Length > 0) m_Owned[0] = true; } }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => SetShared(value); }
        public Material[] materials { get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); } set { SetShared(value); for (int i = 0; i < m_Owned.Length; i++) m_Owned[i] = true; } }
        public virtual Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var t = transform;
                if (mf != null && mf.sharedMesh != null) return TransformBounds(mf.sharedMesh.bounds, t);
                return new Bounds(t.position, Vector3.zero);
            }
        }
        internal static Bounds TransformBounds(Bounds local, Transform t)
        {
            var c = local.center; var e = local.extents; var m = t.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool castShadows { get => shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.Off; set => shadowCastingMode = value ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public UnityEngine.Rendering.LightProbeUsage lightProbeUsage { get; set; }
        public UnityEngine.Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public Transform probeAnchor { get; set; }
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        MaterialPropertyBlock m_Block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }
        /// <summary>
        /// Empty body: dest is left unchanged even after SetPropertyBlock, unlike Unity, which
        /// copies the renderer's block into it.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
        public bool HasPropertyBlock() => m_Block != null;
    }
    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }
    public class MeshRenderer : Renderer { public Mesh additionalVertexStreams { get; set; } }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get; set; }
        /// <summary>
        /// Always 0, and SetBlendShapeWeight below stores nothing, unlike Unity.
        /// </summary>
        public float GetBlendShapeWeight(int index) => 0f;
        public void SetBlendShapeWeight(int index, float value) { }
        /// <summary>
        /// Copies the shared mesh's positions and triangles without applying bones or blend shapes,
        /// and leaves normals and uvs untouched, unlike Unity, which bakes the current skinned
        /// pose.
        /// </summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.triangles = sharedMesh.triangles; } }
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; }
    }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum LineAlignment { View, Local, TransformZ = 1 }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }
    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public int numPositions { get => positionCount; set => positionCount = value; }
        public void SetVertexCount(int count) => positionCount = count;
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position; }
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions) { m_Positions = (Vector3[])positions.Clone(); }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, m_Positions.Length); Array.Copy(m_Positions, positions, n); return n; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void Simplify(float tolerance) { }
    }
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public float minVertexDistance { get; set; } = 0.1f;
        /// <summary>
        /// Always 0, and Clear and AddPosition below do nothing: this stub records no trail points,
        /// unlike Unity.
        /// </summary>
        public int positionCount => 0;
        public void Clear() { }
        public void AddPosition(Vector3 position) { }
    }
    public class BillboardRenderer : Renderer { }

    public enum TextAlignment { Left, Center, Right }
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public float offsetZ { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; } = Color.white;
        public float tabSize { get; set; } = 4f;
        public bool richText { get; set; } = true;
    }

    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public float bounceIntensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public int cullingMask { get; set; } = -1;
        public LightRenderMode renderMode { get; set; }
        public Texture cookie { get; set; }
        public float cookieSize { get; set; } = 10f;
        public Flare flare { get; set; }
        public float colorTemperature { get; set; } = 6570f;
    }
    public sealed class Flare : Object { }
    public sealed class LensFlare : Behaviour { public float brightness { get; set; } = 1f; public Color color { get; set; } = Color.white; public float fadeSpeed { get; set; } = 3f; public Flare flare { get; set; } }
    public sealed class Projector : Behaviour { public Material material { get; set; } public float nearClipPlane { get; set; } = 0.1f; public float farClipPlane { get; set; } = 100f; public float fieldOfView { get; set; } = 30f; public float aspectRatio { get; set; } = 1f; public bool orthographic { get; set; } public float orthographicSize { get; set; } = 2f; public int ignoreLayers { get; set; } }
    /// <summary>
    /// GetLODs is always empty and SetLODs stores nothing, unlike Unity, where SetLODs changes what
    /// GetLODs returns.
    /// </summary>
    public class LODGroup : Component { public bool enabled { get; set; } = true; public void RecalculateBounds() { } public void ForceLOD(int index) { } public int lodCount => 0; public LOD[] GetLODs() => new LOD[0]; public void SetLODs(LOD[] lods) { } public float size { get; set; } = 1f; }
    public struct LOD { public float screenRelativeTransitionHeight; public Renderer[] renderers; public LOD(float h, Renderer[] r) { screenRelativeTransitionHeight = h; renderers = r; } }
    public class ReflectionProbe : Behaviour { public int RenderProbe() => 0; public float intensity { get; set; } = 1f; public Vector3 size { get; set; } = Vector3.one * 10; }
    public sealed class Skybox : Behaviour { public Material material { get; set; } }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public sealed class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool orthographicProjection => orthographic;
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        public int targetDisplay { get; set; }
        public bool clearStencilAfterLightingPass { get; set; }
        float? m_Aspect;
        public float aspect { get => m_Aspect ?? (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = null;
        public int pixelWidth => (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width));
        public int pixelHeight => (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height));
        public Rect pixelRect { get => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        public Matrix4x4 projectionMatrix
        {
            get => m_Projection ?? (orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => m_Projection = value;
        }
        Matrix4x4? m_Projection;
        public void ResetProjectionMatrix() => m_Projection = null;
        /// <summary>
        /// The setter ignores the value, so the view matrix always follows the transform, unlike
        /// Unity, which keeps a custom view matrix until it is reset.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix { get => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix; set { } }
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        // Every camera made, so main and allCameras (read by each renderer's isVisible every frame) need not look through every object.
        static readonly List<Camera> s_Made = new List<Camera>();
        public Camera() { s_Made.Add(this); }
        static IEnumerable<Camera> Enabled() { s_Made.RemoveAll(c => c.destroyed); return s_Made.Where(c => c.enabled && c.m_GameObject != null && c.m_GameObject.activeInHierarchy && !c.m_GameObject.IsAssetTree()); }
        public static Camera main => Enabled().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera current => main;
        public static Camera[] allCameras => Enabled().ToArray();
        public static int allCamerasCount => allCameras.Length;
        public static int GetAllCameras(Camera[] cameras) { var a = allCameras; int n = Math.Min(a.Length, cameras.Length); Array.Copy(a, cameras, n); return n; }

        /// <summary>
        /// Works from fieldOfView or orthographicSize and aspect directly and never reads a matrix
        /// assigned to projectionMatrix, unlike Unity, which projects through that matrix.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = transform.InverseTransformPoint(p);
            // InverseTransformPoint includes scale; cameras are unscaled in practice
            float z = local.z;
            if (orthographic)
            {
                float h = orthographicSize, w = orthographicSize * aspect;
                return new Vector3(local.x / (2 * w) + 0.5f, local.y / (2 * h) + 0.5f, z);
            }
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Math.Abs(z) < 1e-6f) z = 1e-6f;
            float vx = local.x / (z * tan * aspect), vy = local.y / (z * tan);
            return new Vector3(vx * 0.5f + 0.5f, vy * 0.5f + 0.5f, z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float z = v.z;
            if (orthographic)
            {
                float h = orthographicSize, w = orthographicSize * aspect;
                return transform.TransformPoint(new Vector3((v.x - 0.5f) * 2 * w, (v.y - 0.5f) * 2 * h, z));
            }
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return transform.TransformPoint(new Vector3((v.x - 0.5f) * 2 * z * tan * aspect, (v.y - 0.5f) * 2 * z * tan, z));
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); var pr = pixelRect; return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Vector3 ScreenToViewportPoint(Vector3 s) { var pr = pixelRect; return new Vector3((s.x - pr.x) / pr.width, (s.y - pr.y) / pr.height, s.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { var pr = pixelRect; return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z); }
        /// <summary>
        /// A perspective ray starts at the camera position here, while Unity starts it on the near
        /// clip plane; both point the same way.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 v)
        {
            if (orthographic) { var o = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)); return new Ray(o, transform.forward); }
            var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(transform.position, near - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
        /// <summary>
        /// Empty body: nothing is drawn, so targetTexture and RenderTexture.active keep their
        /// contents, unlike Unity.
        /// </summary>
        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
        public void CopyFrom(Camera other) { fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; rect = other.rect; depth = other.depth; }
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void RemoveAllCommandBuffers() { }
    }
    public sealed class FlareLayer : Behaviour { }

    public static class Graphics
    {
        /// <summary>
        /// Empty body: dest keeps its contents and the material is never applied, unlike Unity,
        /// which copies source through the material; the other Blit overloads do the same.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void SetRenderTarget(RenderTexture rt) { }
    }
    public static class GL
    {
        public const int LINES = 1, TRIANGLES = 4, QUADS = 7, LINE_STRIP = 2, TRIANGLE_STRIP = 5;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void LoadPixelMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
        public static void TexCoord(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Flush() { }
        public static bool wireframe { get; set; }
        public static bool sRGBWrite { get; set; }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }
    public static class ScreenCapture
    {
        /// <summary>
        /// Only logs the file name and writes no file, unlike Unity, which saves a PNG of the
        /// screen.
        /// </summary>
        public static void CaptureScreenshot(string filename) => Debug.Log("ScreenCapture.CaptureScreenshot: " + filename);
        public static void CaptureScreenshot(string filename, int superSize) => CaptureScreenshot(filename);
        /// <summary>
        /// Gives a screen-sized texture whose pixels stay at their default values rather than the
        /// rendered frame, unlike Unity.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height);
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum IndexFormat { UInt16, UInt32 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum CullMode { Off, Front, Back }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum GraphicsDeviceType { OpenGLCore = 17, Direct3D11 = 2, Null = 4, Vulkan = 21, Metal = 16 }
    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }
    /// <summary>
    /// Records nothing: DrawMesh and DrawRenderer are empty, and the camera's AddCommandBuffer
    /// ignores the buffer, unlike Unity, which runs the recorded commands at the camera event.
    /// </summary>
    public class CommandBuffer
    {
        public string name { get; set; }
        public void Clear() { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) { }
        public void DrawRenderer(Renderer renderer, Material material) { }
        public void Release() { }
    }
}
