// Stand-in for Unity's renderer types: textures, sprites, shaders, materials (which keep their floats, colours and textures), Graphics, GL, Camera, Screen, QualitySettings; they do no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create()
        {
            return true;
        }

        public void Release()
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // Stand-in member: polygons in sprite units set by the host; when empty the rectangle is the shape.
        public List<Vector2[]> physicsShapes = new List<Vector2[]>();

        // A blank 100x100 sprite, as the scene's placeholder art.
        public Sprite() : this(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(50, 50), 100f)
        {
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivotPixels, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            pivot = pivotPixels;
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit);
        }

        public int GetPhysicsShapeCount()
        {
            return physicsShapes.Count > 0 ? physicsShapes.Count : 1;
        }

        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            if (shapeIdx < 0 || shapeIdx >= GetPhysicsShapeCount())
            {
                throw new System.IndexOutOfRangeException("shapeIdx " + shapeIdx + " is out of range of the sprite's physics shapes.");
            }
            physicsShape.Clear();
            if (physicsShapes.Count > 0)
            {
                physicsShape.AddRange(physicsShapes[shapeIdx]);
                return physicsShape.Count;
            }
            float left = (0f - pivot.x) / pixelsPerUnit;
            float bottom = (0f - pivot.y) / pixelsPerUnit;
            float right = (rect.width - pivot.x) / pixelsPerUnit;
            float top = (rect.height - pivot.y) / pixelsPerUnit;
            physicsShape.Add(new Vector2(left, bottom));
            physicsShape.Add(new Vector2(right, bottom));
            physicsShape.Add(new Vector2(right, top));
            physicsShape.Add(new Vector2(left, top));
            return 4;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, float> _globalFloats = new Dictionary<int, float>();

        public static Shader Find(string name)
        {
            lock (_found)
            {
                if (!_found.TryGetValue(name, out Shader shader))
                {
                    shader = new Shader { name = name };
                    _found[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out int id))
                {
                    id = _ids.Count + 1;
                    _ids[name] = id;
                }
                return id;
            }
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            _globalFloats[nameID] = value;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();

        public Shader shader { get; set; }

        // A blank material asset on Unity's default UI shader.
        public Material() : this(Shader.Find("UI/Default"))
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _floats = new Dictionary<int, float>(source._floats);
            _colors = new Dictionary<int, Color>(source._colors);
            _textures = new Dictionary<int, Texture>(source._textures);
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out float value) ? value : 0f;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public Color GetColor(int nameID) => _colors.TryGetValue(nameID, out Color value) ? value : default;

        public void SetVector(string name, Vector4 value) { }
        public void SetVector(int nameID, Vector4 value) { }

        public void SetTexture(int nameID, Texture value) => _textures[nameID] = value;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color, Material mat = null, int pass = -1)
        {
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }
    }

    public class Camera : Behaviour
    {
        // The first enabled camera tagged MainCamera, as in Unity.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (camera.isActiveAndEnabled && camera.gameObject.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public RefreshRate refreshRateRatio { get; set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;

        public static Resolution currentResolution => new Resolution
        {
            refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 }
        };
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
