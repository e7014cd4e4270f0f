// Stand-in for Unity's rendering (UnityEngine): cameras with their projection, view and oblique
// matrices, materials holding property values, shaders' property ids and globals, renderers,
// meshes and textures as named placeholders, and Graphics, GL and Gizmos as calls that draw
// nothing (GL counts the vertices it was given, Gizmos records the shapes and colours asked for).
// Camera.Render draws nothing either: it counts its calls and sends OnPreCull, OnPreRender and
// OnPostRender to the camera's scripts. Left out: pixels, shaders' code, culling, mesh data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Texture : Object { }
    public class RenderTexture : Texture { }
    public class Mesh : Object { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, int> Globals = new Dictionary<int, int>();

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }

        public static void SetGlobalInt(int nameID, int value) { Globals[nameID] = value; }
        public static int GetGlobalInt(string name) { return Globals.TryGetValue(PropertyToID(name), out int v) ? v : 0; }
    }

    // A property set by name or by PropertyToID id lands in the same slot; ints are kept as floats.
    public class Material : Object
    {
        readonly Dictionary<int, object> Values;

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            Values = new Dictionary<int, object>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            Values = new Dictionary<int, object>(source.Values);
        }

        T Get<T>(int id) { return Values.TryGetValue(id, out object v) && v is T t ? t : default(T); }

        public void SetFloat(int nameID, float value) { Values[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetColor(string name, Color value) { Values[Shader.PropertyToID(name)] = value; }
        public void SetVector(string name, Vector4 value) { Values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(string name, Texture value) { Values[Shader.PropertyToID(name)] = value; }

        public float GetFloat(string name) { return Get<float>(Shader.PropertyToID(name)); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public Color GetColor(string name) { return Get<Color>(Shader.PropertyToID(name)); }
        public Vector4 GetVector(string name) { return Get<Vector4>(Shader.PropertyToID(name)); }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }

        public bool SetPass(int pass) { return true; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material slot;
        bool ownCopy;

        // The first read makes this renderer's own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (!ownCopy && slot != null) slot = new Material(slot);
                ownCopy = true;
                return slot;
            }
            set { slot = value; ownCopy = true; }
        }

        public Material sharedMaterial { get { return slot; } set { slot = value; ownCopy = false; } }

        // The world box of a unit mesh through the transform.
        public Bounds bounds { get { return transform.WorldBounds(new Bounds(Vector3.zero, Vector3.one)); } }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;
        public Rect rect = new Rect(0, 0, 1, 1);
        public DepthTextureMode depthTextureMode;

        Matrix4x4? customProjection;

        public int RenderCount { get; private set; }

        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }

        // OpenGL style perspective from fieldOfView and the pixel aspect, until one is set.
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue) return customProjection.Value;
                float f = 1 / Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f), n = nearClipPlane, fa = farClipPlane;
                Matrix4x4 p = new Matrix4x4();
                p[0, 0] = f * pixelHeight / pixelWidth;
                p[1, 1] = f;
                p[2, 2] = -(fa + n) / (fa - n);
                p[2, 3] = -2 * fa * n / (fa - n);
                p[3, 2] = -1;
                return p;
            }
            set { customProjection = value; }
        }

        // Camera space looks down -z.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                return Matrix4x4.Scale(new Vector3(1, 1, -1))
                    * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
        }

        // The projection with its near plane moved onto the camera-space clip plane.
        public Matrix4x4 CalculateObliqueMatrix(Vector4 clipPlane)
        {
            Matrix4x4 p = projectionMatrix;
            Vector4 corner = p.inverse * new Vector4(Math.Sign(clipPlane.x), Math.Sign(clipPlane.y), 1, 1);
            Vector4 c = clipPlane * (2 / Vector4.Dot(clipPlane, corner));
            for (int col = 0; col < 4; col++) p[2, col] = c[col] - p[3, col];
            return p;
        }

        public void Render()
        {
            RenderCount++;
            FrameDriver.SendTo(gameObject, "OnPreCull");
            FrameDriver.SendTo(gameObject, "OnPreRender");
            FrameDriver.SendTo(gameObject, "OnPostRender");
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static int VertexCount { get; set; }
        public static Matrix4x4 modelview { get; set; }

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) { return proj; }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { VertexCount++; }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static readonly List<(string Shape, Color Color)> Drawn = new List<(string, Color)>();

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { Drawn.Add(("Mesh", color)); }
        public static void DrawWireCube(Vector3 center, Vector3 size) { Drawn.Add(("WireCube", color)); }
        public static void DrawRay(Vector3 from, Vector3 direction) { Drawn.Add(("Ray", color)); }
    }
}

namespace UnityEngine.Rendering
{
    // The scripts import this namespace without calling into it.
    public enum ShadowCastingMode { Off, On }
}
