// Engine stand-in: assets (Texture2D, Sprite, TextAsset, Font), Application, Input, Screen, Animator,
// CanvasGroup and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's four wrap modes are here, and no pixel access in this stub reads the
    /// wrapMode a texture keeps.
    /// </summary>
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4 }

    /// <summary>Keeps its pixels, row 0 at the bottom as in Unity.</summary>
    public class Texture2D : Object
    {
        internal Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mipChain arguments are ignored; each texture is just one Color per pixel,
        /// with no mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(0.804f, 0.804f, 0.804f);
            }
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public TextureWrapMode wrapMode { get; set; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        /// <summary>
        /// Unity clamps or repeats out-of-range coordinates by wrapMode, but this stub indexes the
        /// array directly. An x past the width reads from the next row, and other stray coordinates
        /// throw.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        /// <summary>
        /// This does nothing, where Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Decodes PNG or JPG bytes (StbImageSharp) and takes their size.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try
            {
                img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = img.Width;
            height = img.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
                }
            }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture?.name };
    }

    public class TextAsset : Object
    {
        /// <summary>For the host: an asset holding a file's bytes.</summary>
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; }
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        internal static bool quitRequested;

        /// <summary>
        /// Unity derives this path from the company and product names. Here it is $DATA_PATH or a
        /// folder under the home directory, created on every read.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                // Read each time, so that a test can point a new run at a folder of its own
                string env = Environment.GetEnvironmentVariable("DATA_PATH");
                string dataPath = string.IsNullOrEmpty(env)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".assessment-app")
                    : Path.GetFullPath(env);
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }

        public static string version => "1.0.0";
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => quitRequested = true;

        /// <summary>
        /// This completes at once, and HasUserAuthorization always answers true, where in Unity
        /// both depend on the user's choice and the platform.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            return new AsyncOperation { isDone = true };
        }

        public static bool HasUserAuthorization(UserAuthorization mode) => true;
    }

    public enum KeyCode { Return = 13 }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), pending = new HashSet<KeyCode>();

        /// <summary>Player: the key counts as pressed during the next frame.</summary>
        internal static void Press(KeyCode key) => pending.Add(key);

        internal static void EndFrame()
        {
            down.Clear();
            down.UnionWith(pending);
            pending.Clear();
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Animator : Behaviour
    {
        internal readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public static int StringToHash(string name)
        {
            // Unity's hash is its own and the same in every run, but .NET string hashing can
            // differ between processes. So these ids do not match Unity's and may change from run
            // to run.
            int hash = name.GetHashCode(StringComparison.Ordinal);
            names[hash] = name;
            return hash;
        }

        public void SetBool(int id, bool value) => parameters[id] = value;
        /// <summary>
        /// The trigger stays true until it is set again, since no state machine consumes it as
        /// Unity's does.
        /// </summary>
        public void SetTrigger(int id) => parameters[id] = true;

        /// <summary>The parameters set so far, for the player's screen listing.</summary>
        internal string Describe() => string.Join(" ", parameters.Select(p => $"{names[p.Key]}={p.Value}"));
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}
