// Stand-in for the Unity engine's rendering types (textures, meshes, materials, renderers, cameras,
// lights, compute buffers): keeps the values set on them, draws nothing. Texture2D holds its pixels
// and EncodeToPNG writes a real PNG; Camera's screen/world conversions are real math.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public enum TextureFormat { R8 = 63 }

    public enum FilterMode { Point = 0 }

    public enum ComputeBufferType { IndirectArguments = 256 }

    public class Texture : Object {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    /// <summary>Pixels are stored row by row from the bottom: index = y * width + x.</summary>
    public class Texture2D : Texture {
        readonly Color[] pixels;

        public int minimumMipmapLevel { get; set; }

        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// The format and mipChain arguments are ignored here: pixels are always kept as Color
        /// values and no mipmaps are made, unlike Unity, which stores the texture in the given
        /// format and builds a mip chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public Color GetPixel(int x, int y) {
            if (pixels.Length == 0) return default;
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color) {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height) {
                throw new ArgumentException("Texture2D.SetPixels: block is out of the texture's bounds");
            }
            if (colors.Length < blockWidth * blockHeight) {
                throw new ArgumentException("Texture2D.SetPixels: array is too small for the block");
            }
            for (int j = 0; j < blockHeight; j++) {
                Array.Copy(colors, j * blockWidth, pixels, (y + j) * width + x, blockWidth);
            }
        }

        /// <summary>
        /// Does nothing in this stub, since GetPixel and EncodeToPNG read the pixel array directly;
        /// Unity uploads the changed pixels to the GPU here, and until then rendering does not see
        /// them.
        /// </summary>
        public void Apply() { }

        /// <summary>RGBA bytes, top row first (Unity's y = 0 is the bottom row).</summary>
        internal byte[] ToRgba32TopDown() {
            byte[] bytes = new byte[width * height * 4];
            int i = 0;
            for (int y = height - 1; y >= 0; y--) {
                for (int x = 0; x < width; x++) {
                    Color c = pixels[y * width + x];
                    bytes[i++] = ToByte(c.r);
                    bytes[i++] = ToByte(c.g);
                    bytes[i++] = ToByte(c.b);
                    bytes[i++] = ToByte(c.a);
                }
            }
            return bytes;
        }

        static byte ToByte(float f) { return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f); }
    }

    public static class ImageConversion {
        /// <summary>The texture as a PNG file's bytes, written by StbImageWriteSharp.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex) {
            using MemoryStream stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(tex.ToRgba32TopDown(), tex.width, tex.height,
                StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    public class Sprite : Object { }

    public class Mesh : Object {
        Vector3[] vertexArray = new Vector3[0];

        /// <summary>A copy of the vertices, as in Unity; assign the array back to change them.</summary>
        public Vector3[] vertices {
            get { return (Vector3[])vertexArray.Clone(); }
            set { vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        /// <summary>
        /// These three give 0 for any submesh in this stub, and RecalculateNormals changes nothing;
        /// Unity returns the submesh's real index count, first index and base vertex, and computes
        /// normals from the triangles.
        /// </summary>
        public uint GetIndexCount(int submesh) { return 0; }
        public uint GetIndexStart(int submesh) { return 0; }
        public uint GetBaseVertex(int submesh) { return 0; }
        public void RecalculateNormals() { }
    }

    public class Shader : Object {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>The same id for the same name, for the life of the program.</summary>
        public static int PropertyToID(string name) {
            lock (ids) {
                if (!ids.TryGetValue(name, out int id)) {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }
    }

    public class Material : Object {
        readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureOffset { get; set; } = Vector2.zero;
        public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

        public Material() { }

        internal Material(Material source) {
            name = source.name;
            color = source.color;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            foreach (var pair in source.properties) properties[pair.Key] = pair.Value;
        }

        public void SetColor(string name, Color value) { properties[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { properties[nameID] = value; }
        public void SetVector(string name, Vector4 value) { properties[Shader.PropertyToID(name)] = value; }
        public void SetBuffer(string name, ComputeBuffer value) { properties[Shader.PropertyToID(name)] = value; }
    }

    public class MaterialPropertyBlock {
        readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) { properties[nameID] = value; }
    }

    public class Renderer : Component {
        Material[] materialArray;
        // The renderer whose own copies materialArray holds; a copy made by Instantiate still
        // points at the original, so it makes its own copies on first use.
        Renderer instancedBy;

        public bool enabled { get; set; } = true;

        /// <summary>This renderer's own copy of its first material (a new one when none was assigned).</summary>
        public Material material {
            get { return MakeOwnMaterials()[0]; }
            set { MakeOwnMaterials()[0] = value; }
        }

        /// <summary>Assigns the first material shared, without a copy of this renderer's own.</summary>
        public Material sharedMaterial {
            set { materialArray = new Material[] { value }; instancedBy = null; }
        }

        // Per-renderer property overrides; null clears them.
        MaterialPropertyBlock propertyBlock;
        public void SetPropertyBlock(MaterialPropertyBlock properties) { propertyBlock = properties; }

        public Material[] materials {
            get { return MakeOwnMaterials(); }
            set {
                materialArray = value == null ? null : (Material[])value.Clone();
                instancedBy = this;
            }
        }

        Material[] MakeOwnMaterials() {
            if (materialArray == null || materialArray.Length == 0) {
                materialArray = new Material[1];
            }
            if (instancedBy != this) {
                Material[] own = new Material[materialArray.Length];
                for (int i = 0; i < own.Length; i++) {
                    own[i] = materialArray[i] == null ? null : new Material(materialArray[i]);
                }
                materialArray = own;
                instancedBy = this;
            }
            for (int i = 0; i < materialArray.Length; i++) {
                materialArray[i] ??= new Material();
            }
            return materialArray;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
    }

    public class MeshFilter : Component {
        Mesh meshValue;

        public Mesh mesh {
            get { return meshValue ??= new Mesh(); }
            set { meshValue = value; }
        }
    }

    public class Collider : Component {
        public bool enabled { get; set; } = true;

        /// <summary>No shapes here: the collider's position is its closest point.</summary>
        public Vector3 ClosestPoint(Vector3 position) { return transform.position; }
    }

    public class BoxCollider : Collider { }

    /// <summary>A camera with a fixed 60 degree vertical field of view over the whole screen.</summary>
    public class Camera : Behaviour {
        const float fieldOfView = 60f;

        float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        public Ray ScreenPointToRay(Vector3 pos) {
            float nx = Screen.width > 0 ? pos.x / Screen.width * 2f - 1f : 0f;
            float ny = Screen.height > 0 ? pos.y / Screen.height * 2f - 1f : 0f;
            Vector3 local = new Vector3(nx * TanHalfFov * Aspect, ny * TanHalfFov, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float vx = local.x / (local.z * TanHalfFov * Aspect);
            float vy = local.y / (local.z * TanHalfFov);
            return new Vector3((vx + 1f) * 0.5f, (vy + 1f) * 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }
    }

    public class Canvas : Behaviour {
        public float scaleFactor { get; set; } = 1f;
    }

    public class Light : Behaviour {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class ComputeBuffer {
        internal Array data;

        /// <summary>
        /// Count, stride and buffer type are ignored and nothing is allocated here; Unity allocates
        /// count elements of stride bytes each. SetData below keeps a clone of the whole array,
        /// with none of Unity's size checks against the buffer.
        /// </summary>
        public ComputeBuffer(int count, int stride) { }

        public ComputeBuffer(int count, int stride, ComputeBufferType type) { }

        public void SetData(Array data) { this.data = (Array)data.Clone(); }

        public void Release() { data = null; }
    }

    public static class Graphics {
        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds,
            ComputeBuffer bufferWithArgs, int argsOffset, MaterialPropertyBlock properties,
            Rendering.ShadowCastingMode castShadows, bool receiveShadows) { }
    }

    public class GUI {
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
