// Stand-in for Unity's rendering types: Mesh, renderers, Material, Sprite, Texture2D (real PNG), Camera; and the screenshot.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private Color[] _colors = new Color[0];
        private BoneWeight[] _boneWeights = new BoneWeight[0];
        private Matrix4x4[] _bindposes = new Matrix4x4[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };

        private static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public Vector3[] vertices { get => Copy(_vertices); set => _vertices = Copy(value); }
        public Vector3[] normals { get => Copy(_normals); set => _normals = Copy(value); }
        public Vector2[] uv { get => Copy(_uv); set => _uv = Copy(value); }
        public Color[] colors { get => Copy(_colors); set => _colors = Copy(value); }
        public BoneWeight[] boneWeights { get => Copy(_boneWeights); set => _boneWeights = Copy(value); }
        public Matrix4x4[] bindposes { get => Copy(_bindposes); set => _bindposes = Copy(value); }
        public int vertexCount => _vertices.Length;
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count > value) _subMeshes.RemoveAt(_subMeshes.Count - 1);
                while (_subMeshes.Count < value) _subMeshes.Add(new int[0]);
            }
        }

        public int[] triangles
        {
            get => _subMeshes.SelectMany(t => t).ToArray();
            set
            {
                _subMeshes = new List<int[]> { Copy(value) };
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh) => Copy(_subMeshes[submesh]);

        public void SetTriangles(int[] tris, int submesh)
        {
            _subMeshes[submesh] = Copy(tris);
            RecalculateBounds();
        }

        public void RecalculateBounds() => bounds = Around(_vertices);

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (int[] t in _subMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(_vertices[t[i + 1]] - _vertices[t[i]], _vertices[t[i + 2]] - _vertices[t[i]]);
                    n[t[i]] += f;
                    n[t[i + 1]] += f;
                    n[t[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            _normals = n;
        }

        public void MarkDynamic() { }

        public void Clear()
        {
            _vertices = _normals = new Vector3[0];
            _uv = new Vector2[0];
            _colors = new Color[0];
            _boneWeights = new BoneWeight[0];
            _subMeshes = new List<int[]> { new int[0] };
        }

        public void Optimize() { }
        /// <summary>
        /// Empty in this stub, as are MarkDynamic and Optimize, so UploadMeshData(true) leaves
        /// every array readable; Unity uploads the data to the GPU and, with true, frees the
        /// readable copy so later reads fail.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        internal static Bounds Around(IEnumerable<Vector3> points)
        {
            bool first = true;
            Bounds b = new Bounds();
            foreach (Vector3 p in points)
            {
                if (first) b = new Bounds(p, Vector3.zero);
                else b.Encapsulate(p);
                first = false;
            }
            return b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        private bool _instanced;
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set { _materials = (Material[])value.Clone(); _instanced = false; }
        }

        // Unity's renderer.material: a copy of the shared material, made once, owned by this renderer.
        public Material material
        {
            get
            {
                if (!_instanced && _materials.Length > 0 && _materials[0] != null) _materials[0] = new Material(_materials[0]);
                _instanced = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; _instanced = true; }
        }

        /// <summary>
        /// Unity's renderer.materials hands back a new array and turns every shared material into
        /// one this renderer owns; this stub returns its own live array and makes no copies, so
        /// writing into it or changing its materials also changes the shared ones.
        /// </summary>
        public Material[] materials
        {
            get => _materials;
            set => sharedMaterials = value;
        }

        // Bounds in the object's own space (null: nothing drawn).
        internal virtual Bounds? LocalBounds() => null;

        public Bounds bounds
        {
            get
            {
                Bounds? local = LocalBounds();
                if (local == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 c = local.Value.center, e = local.Value.extents;
                var corners = new List<Vector3>();
                for (int i = 0; i < 8; i++)
                    corners.Add(transform.TransformPoint(c + Vector3.Scale(e, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
                return Mesh.Around(corners);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds() => GetComponent<MeshFilter>()?.sharedMesh?.bounds;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public bool updateWhenOffscreen { get; set; }
        internal override Bounds? LocalBounds() => sharedMesh?.bounds;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override Bounds? LocalBounds() => sprite?.bounds;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds { get; private set; }

        // pivot: relative to the rect (0..1), as Unity's Sprite.Create takes it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
        {
            var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
            var center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0);
            return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, bounds = new Bounds(center, size) };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// This stub always returns a new Shader with the given name; Unity's Shader.Find returns
        /// null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public Shader shader { get; set; }
        public Vector2 mainTextureOffset { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader?.name; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            mainTextureOffset = source.mainTextureOffset;
            _colors = new Dictionary<string, Color>(source._colors);
        }

        public void SetColor(string propertyName, Color color) => _colors[propertyName] = color;
        public Color GetColor(string propertyName) => _colors.TryGetValue(propertyName, out Color c) ? c : new Color(0, 0, 0, 0);
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private byte[] _pixels; // RGBA8, row 0 at the bottom as in Unity
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipmap argument is ignored and each pixel always takes 4 bytes, whatever the format;
        /// Unity builds a mip chain when asked and sizes its storage by the format, such as 3 bytes
        /// a pixel for RGB24.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            _pixels = new byte[width * height * 4];
        }

        // The screen holds nothing drawn: reading it gives opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = Math.Max(0, destY); y < Math.Min(height, destY + (int)source.height); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(width, destX + (int)source.width); x++)
                {
                    int o = (y * width + x) * 4;
                    _pixels[o] = _pixels[o + 1] = _pixels[o + 2] = 0;
                    _pixels[o + 3] = 255;
                }
        }

        /// <summary>
        /// Unity uploads changed pixels to the GPU here; in this stub pixel writes already land in
        /// the array that EncodeToPNG reads, so skipping Apply changes nothing.
        /// </summary>
        public void Apply() { }

        /// <summary>
        /// Always writes 8-bit RGBA, even for an RGB24 texture such as the screenshot; Unity leaves
        /// out the alpha channel for RGB24.
        /// </summary>
        public byte[] EncodeToPNG() => Png.Encode(_pixels, width, height);

        /// <summary>
        /// Only PNG is read here and anything else returns false; Unity's LoadImage also takes JPG.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            byte[] px = Png.Decode(data, out int w, out int h);
            if (px == null) return false;
            width = w;
            height = h;
            _pixels = px;
            format = TextureFormat.RGBA32;
            return true;
        }
    }

    // A small PNG writer/reader: 8-bit RGBA out; 8-bit grey, grey+alpha, RGB, RGBA in, not interlaced.
    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static byte[] Encode(byte[] px, int w, int h)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = h - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    z.Write(px, y * w * 4, w * 4);
                }
            var header = new byte[13];
            Put(header, 0, w);
            Put(header, 4, h);
            header[8] = 8;
            header[9] = 6;
            var o = new MemoryStream();
            o.Write(Signature);
            Chunk(o, "IHDR", header);
            Chunk(o, "IDAT", raw.ToArray());
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        internal static byte[] Decode(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 8 || !d.Take(8).SequenceEqual(Signature)) return null;
            int depth = 0, type = 0, interlace = 0;
            var idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= d.Length; pos += Get(d, pos) + 12)
            {
                string t = Encoding.ASCII.GetString(d, pos + 4, 4);
                if (t == "IHDR")
                {
                    w = Get(d, pos + 8);
                    h = Get(d, pos + 12);
                    depth = d[pos + 16];
                    type = d[pos + 17];
                    interlace = d[pos + 20];
                }
                else if (t == "IDAT") idat.Write(d, pos + 8, Get(d, pos));
            }
            int ch = type == 6 ? 4 : type == 2 ? 3 : type == 4 ? 2 : type == 0 ? 1 : 0;
            if (depth != 8 || ch == 0 || interlace != 0) return null;
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] r = raw.ToArray();
            int stride = w * ch;
            byte[] prev = new byte[stride], cur = new byte[stride], px = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                int f = r[y * (stride + 1)];
                Array.Copy(r, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= ch ? cur[i - ch] : 0, b = prev[i], c = i >= ch ? prev[i - ch] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    cur[i] += (byte)(f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = ((h - 1 - y) * w + x) * 4, s = x * ch, g = ch >= 3 ? 1 : 0;
                    px[o] = cur[s];
                    px[o + 1] = cur[s + g];
                    px[o + 2] = cur[s + 2 * g];
                    px[o + 3] = ch == 4 ? cur[s + 3] : ch == 2 ? cur[s + 1] : (byte)255;
                }
                (prev, cur) = (cur, prev);
            }
            return px;
        }

        private static int Get(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

        private static void Put(byte[] b, int i, int v)
        {
            b[i] = (byte)(v >> 24);
            b[i + 1] = (byte)(v >> 16);
            b[i + 2] = (byte)(v >> 8);
            b[i + 3] = (byte)v;
        }

        private static void Chunk(Stream o, string type, byte[] data)
        {
            var body = new byte[data.Length + 4];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in body)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (0u - (crc & 1)));
            }
            var tail = new byte[8];
            Put(tail, 0, data.Length);
            Put(tail, 4, (int)~crc);
            o.Write(tail, 0, 4);
            o.Write(body);
            o.Write(tail, 4, 4);
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;

        // The enabled camera tagged MainCamera, else the first one.
        public static Camera main
        {
            get
            {
                var all = Engine.FindAll<Camera>().Where(c => c.enabled).ToList();
                // If no enabled camera is tagged MainCamera, this stub falls back to the first
                // enabled camera; Unity's Camera.main returns null in that case.
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        // Orthographic projection onto the whole screen, pixels from the bottom left; z: distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            float w = Screen.width, h = Screen.height;
            return new Vector3(w / 2 + p.x / (orthographicSize * w / h) * w / 2, h / 2 + p.y / orthographicSize * h / 2, p.z);
        }
    }

    // Application.CaptureScreenshot's work: nothing is drawn, so the shot is an opaque black PNG of the screen's size.
    internal static class Screenshot
    {
        // Unity writes the shot at the end of the frame: Engine.Frame writes those asked for, after the end-of-frame coroutines.
        internal static readonly List<string> Pending = new List<string>();

        internal static void WritePending()
        {
            foreach (string fileName in Pending) Capture(fileName);
            Pending.Clear();
        }

        internal static void Capture(string fileName)
        {
            var shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            string path = Path.Combine(Application.persistentDataPath, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, shot.EncodeToPNG());
        }
    }
}
