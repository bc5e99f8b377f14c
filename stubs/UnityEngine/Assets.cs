// Stand-in for the game engine: pictures, materials, the camera, ray casts, model bundles and JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    /// <summary>Pixels kept as RGBA32 bytes.</summary>
    public class Texture2D : Object
    {
        byte[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// Format and mipChain are ignored: the buffer is always width*height*4 bytes at one level,
        /// where Unity sizes it by format and adds mipmap levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixels = new byte[width * height * 4];
        }

        public byte[] GetRawTextureData() { return (byte[])pixels.Clone(); }
        public void LoadRawTextureData(byte[] data) { pixels = (byte[])data.Clone(); }
        /// <summary>
        /// Does nothing in this stub; in Unity it uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        internal bool Decode(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            width = image.Width;
            height = image.Height;
            format = TextureFormat.RGBA32;
            pixels = image.Data;
            return true;
        }

        internal string FirstPixel()
        {
            return pixels.Length < 4 ? "none" : $"#{pixels[0]:X2}{pixels[1]:X2}{pixels[2]:X2}{pixels[3]:X2}";
        }
    }

    /// <summary>
    /// Unity's LoadImage reads only PNG and JPEG; this stub takes whatever StbImageSharp decodes.
    /// </summary>
    public static class ImageConversion
    {
        /// <summary>PNG, JPEG, BMP or GIF; data that cannot be decoded returns false and leaves the texture as it was.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.Decode(data); }
    }

    public class Sprite : Object
    {
        internal Texture2D texture;
        /// <summary>
        /// Rect and pivot are ignored; the sprite keeps only the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
    }

    public class Material : Object
    {
        Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        public Vector2 mainTextureScale { get; set; } = new Vector2(1, 1);
        public void SetTexture(string name, Texture2D texture) { textures[name] = texture; }
        public Texture2D GetTexture(string name) { return textures.TryGetValue(name, out Texture2D t) ? t : null; }
    }

    public class Renderer : Component
    {
        // Not copied by Instantiate: each renderer gets a material of its own.
        [NonSerialized] Material own;
        /// <summary>
        /// A new blank Material, where Unity copies the renderer's shared material.
        /// </summary>
        public Material material { get { return own ?? (own = new Material()); } }
        public bool enabled { get; set; } = true;
    }

    public class MeshRenderer : Renderer
    {
        internal bool fromBundle;
    }

    /// <summary>A perspective camera at its transform over a 1920x1080 screen.</summary>
    public class Camera : Component
    {
        const float Width = 1920, Height = 1080;
        public float fieldOfView { get; set; } = 60;

        /// <summary>
        /// The first Camera found in the scene, whatever its tag or active state, where Unity wants
        /// an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return Engine.Everything().Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); } }

        float TanX { get { return TanY * Width / Height; } }
        float TanY { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }

        public Ray ScreenPointToRay(Vector3 p)
        {
            var d = new Vector3((2 * p.x / Width - 1) * TanX, (2 * p.y / Height - 1) * TanY, 1);
            return new Ray(transform.position, (transform.rotation * d).normalized);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3((l.x / (l.z * TanX) + 1) * Width / 2, (l.y / (l.z * TanY) + 1) * Height / 2, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var l = new Vector3((2 * p.x / Width - 1) * TanX * p.z, (2 * p.y / Height - 1) * TanY * p.z, p.z);
            return transform.position + transform.rotation * l;
        }
    }

    public struct Ray
    {
        internal Vector3 origin, direction;
        internal Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>The nearest mesh from a bundle, each taken as a unit box at its position, scaled by its scale.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float nearest = float.MaxValue;
            foreach (GameObject g in Engine.Everything().Where(g => g.activeInHierarchy))
            {
                MeshRenderer r = g.GetComponent<MeshRenderer>();
                if (r == null || !r.fromBundle) continue;
                Vector3 c = g.transform.position, s = g.transform.lossyScale;
                float near = 0, far = float.MaxValue;
                float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
                // Boxes stay axis-aligned, ignoring rotation, and no colliders are used, unlike
                // Unity's Raycast.
                float[] lo = { c.x - Math.Abs(s.x) / 2, c.y - Math.Abs(s.y) / 2, c.z - Math.Abs(s.z) / 2 };
                float[] hi = { c.x + Math.Abs(s.x) / 2, c.y + Math.Abs(s.y) / 2, c.z + Math.Abs(s.z) / 2 };
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (Math.Abs(d[i]) < 1e-9f)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i]) far = -1;
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < nearest)
                {
                    nearest = near;
                    hit.transform = g.transform;
                }
            }
            return hit.transform != null;
        }
    }

    public class AsyncOperation : YieldInstruction { }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>
    /// A bundle file here is text, one mesh name a line. Its model is a GameObject named after the
    /// file, outside the scene, with one child a line, named by it, each holding a MeshRenderer.
    /// </summary>
    public class AssetBundle : Object
    {
        GameObject model;

        public static AssetBundle LoadFromFile(string path)
        {
            string[] lines;
            try { lines = File.ReadAllLines(path); }
            catch (Exception) { return null; }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            bundle.model = new GameObject(Path.GetFileNameWithoutExtension(path), false);
            foreach (string line in lines.Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var mesh = new GameObject(line, false);
                mesh.AddComponent<MeshRenderer>().fromBundle = true;
                mesh.transform.SetParent(bundle.model.transform, false);
            }
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // Loads at once, so the request is already complete when returned.
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return name == Path.GetFileNameWithoutExtension(this.name) ? model as T : null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest { asset = LoadAsset<T>(name) };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) DestroyImmediate(model);
        }
    }

    public static class JsonUtility
    {
        // A list in the JSON replaces the object's default list.
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        /// <summary>
        /// Newtonsoft also writes public properties and skips private fields, unlike Unity's
        /// JsonUtility, which uses public and [SerializeField] fields.
        /// </summary>
        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }
}
