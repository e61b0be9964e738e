// Engine stand-in: the player - runs frames, reads commands (screen, click, type, select, toggle, slide, drag, key,
// wait, png, quit), raises the input events the engine would, prints Debug lines and the screen; PNG writing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        const double FramePeriod = 1.0 / 60;
        static readonly Stopwatch pace = Stopwatch.StartNew();
        static double nextFrame;

        public static void RegisterScene(string name, Action build) => SceneManager.builders[name] = build;

        public static void LoadMainScene(string name)
        {
            Engine.EnsureMain();
            SceneManager.activeHandle = SceneManager.Build(name, LoadSceneMode.Single).handle;
        }

        static void RunFrames(int count)
        {
            Engine.EnsureMain();
            for (int i = 0; i < count; i++)
            {
                double wait = nextFrame - pace.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                nextFrame = Math.Max(nextFrame, pace.Elapsed.TotalSeconds - FramePeriod) + FramePeriod;
                Engine.Frame();
            }
        }

        /// <summary>Runs frames until nothing has happened for a quarter second and no wait ends within half a second
        /// (at most three seconds).</summary>
        static void RunUntilQuiet()
        {
            double start = pace.Elapsed.TotalSeconds, lastBusy = start;
            while (pace.Elapsed.TotalSeconds - lastBusy < 0.25 && pace.Elapsed.TotalSeconds - start < 3)
            {
                RunFrames(1);
                if (Engine.busy || Coroutines.all.Any(c => c.waitFor is WaitForSeconds && c.resumeAt - Engine.frameTime < 0.5))
                {
                    lastBusy = pace.Elapsed.TotalSeconds;
                }
            }
        }

        public static void Reset()
        {
            Engine.EnsureMain();
            Engine.Reset();
            Application.quitRequested = false;
        }

        public static int Run(TextReader input, TextWriter output)
        {
            Engine.EnsureMain();
            RunUntilQuiet();
            output.Write(Engine.TakeLog());
            output.Flush();
            string line;
            while (!Application.quitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                output.WriteLine("> " + line);
                output.Write(Execute(line));
                output.Flush();
            }
            return 0;
        }

        public static string Execute(string commandLine)
        {
            Engine.EnsureMain();
            string[] words = commandLine.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "", rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (command)
                {
                    case "screen":
                        RunUntilQuiet();
                        PrintScreen();
                        return Engine.TakeLog();
                    case "wait":
                        double until = pace.Elapsed.TotalSeconds + double.Parse(rest, CultureInfo.InvariantCulture);
                        while (pace.Elapsed.TotalSeconds < until)
                        {
                            RunFrames(1);
                        }
                        return Engine.TakeLog();
                    case "quit":
                        Application.Quit();
                        return Engine.TakeLog();
                    case "key":
                        Input.Press(Enum.Parse<KeyCode>(rest, true));
                        break;
                    default:
                        Act(command, rest);
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            RunUntilQuiet();
            return Engine.TakeLog();
        }

        static string TakePath(ref string rest)
        {
            string path;
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                path = rest.Substring(1, end - 1);
                rest = rest.Substring(end + 1).Trim();
            }
            else
            {
                string[] parts = rest.Split(' ', 2);
                path = parts[0];
                rest = parts.Length > 1 ? parts[1].Trim() : "";
            }
            return path;
        }

        static void Act(string command, string rest)
        {
            string path = TakePath(ref rest);
            GameObject target = Find(path);
            if (target == null)
            {
                Engine.Print($"! no object '{path}'");
                return;
            }
            if (!target.activeInHierarchy)
            {
                Engine.Print($"! '{path}' is not active");
                return;
            }
            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable != null && command != "png" && command != "drag" && !(selectable.isActiveAndEnabled && selectable.interactable))
            {
                Engine.Print($"! '{path}' is not interactable");
                return;
            }
            switch (command)
            {
                case "click":
                    Click(target);
                    break;
                case "type":
                    Need<InputField>(target, path)?.Type(rest.Length > 1 && rest.StartsWith("\"") && rest.EndsWith("\"") ? rest[1..^1] : rest);
                    break;
                case "select":
                    Dropdown dropdown = Need<Dropdown>(target, path);
                    if (dropdown != null)
                    {
                        dropdown.value = int.Parse(rest, CultureInfo.InvariantCulture);
                    }
                    break;
                case "toggle":
                    Toggle toggle = Need<Toggle>(target, path);
                    if (toggle != null)
                    {
                        toggle.isOn = rest == "on";
                    }
                    break;
                case "slide":
                    Slider slider = Need<Slider>(target, path);
                    if (slider != null)
                    {
                        slider.value = float.Parse(rest, CultureInfo.InvariantCulture);
                    }
                    break;
                case "drag":
                    string dropPath = TakePath(ref rest);
                    GameObject drop = Find(dropPath);
                    if (drop == null)
                    {
                        Engine.Print($"! no object '{dropPath}'");
                        return;
                    }
                    Drag(target, drop);
                    break;
                case "png":
                    Texture2D tex = Shown(target, out Rect rect);
                    if (tex == null)
                    {
                        Engine.Print($"! '{path}' shows no texture");
                        return;
                    }
                    File.WriteAllBytes(rest, Png.Encode(tex, rect));
                    Engine.Print($"wrote {rest} ({(int)rect.width}x{(int)rect.height})");
                    break;
                default:
                    Engine.Print($"! unknown command '{command}'");
                    break;
            }
        }

        static T Need<T>(GameObject go, string path) where T : Component
        {
            T c = go.GetComponent<T>();
            if (c == null)
            {
                Engine.Print($"! '{path}' has no {typeof(T).Name}");
            }
            return c;
        }

        /// <summary>PATH is an object's name or the end of its /-joined path; a part may end in [n] for the n-th of
        /// equally named siblings (as the screen shows them); the first active match wins.</summary>
        internal static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            GameObject inactive = null;
            foreach (GameObject go in LoadedRoots().SelectMany(r => Engine.Tree(r, true)))
            {
                Transform t = go.transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && (Named(t) == parts[i] || t.name == parts[i]))
                {
                    t = t.parentField;
                    i--;
                }
                if (i < 0)
                {
                    if (go.activeInHierarchy)
                    {
                        return go;
                    }
                    inactive ??= go;
                }
            }
            return inactive;
        }

        /// <summary>The name, with [n] (1-based) when siblings share it.</summary>
        static string Named(Transform t)
        {
            List<Transform> siblings = t.parentField != null ? t.parentField.children : Engine.RootTransforms(t.gameObject.sceneHandle);
            List<Transform> same = siblings.Where(s => s.name == t.name).ToList();
            return same.Count > 1 ? $"{t.name}[{same.IndexOf(t) + 1}]" : t.name;
        }

        static string PathOf(GameObject go)
        {
            string path = Named(go.transform);
            for (Transform t = go.transform.parentField; t != null; t = t.parentField)
            {
                path = Named(t) + "/" + path;
            }
            return path;
        }

        static IEnumerable<GameObject> LoadedRoots() => Engine.roots.ToArray().Where(r => SceneManager.loaded.Contains(r.sceneHandle));

        /// <summary>The handlers of T on the first object, from go upwards, that has an active one.</summary>
        static List<T> Handlers<T>(GameObject go, out GameObject owner)
        {
            for (Transform t = go.transform; t != null; t = t.parentField)
            {
                var found = t.gameObject.components.Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
                if (found.Count > 0)
                {
                    owner = t.gameObject;
                    return found;
                }
            }
            owner = null;
            return new List<T>();
        }

        static void Click(GameObject target)
        {
            var ev = new PointerEventData { position = target.transform.position };
            // The named object is the target directly, with no raycast against what covers it and
            // no check of raycastTarget, unlike Unity's EventSystem, which routes a click to
            // whatever the pointer hits.
            List<IPointerClickHandler> clicks = Handlers<IPointerClickHandler>(target, out _);
            clicks.ForEach(h => h.OnPointerClick(ev));
            if (clicks.Count == 0)
            {
                Engine.Print($"! '{PathOf(target)}' takes no clicks");
            }
        }

        static void Drag(GameObject from, GameObject to)
        {
            var ev = new PointerEventData { position = from.transform.position };
            Handlers<IDragHandler>(from, out GameObject dragged);
            if (dragged == null)
            {
                Handlers<IBeginDragHandler>(from, out dragged);
            }
            if (dragged == null)
            {
                Engine.Print($"! '{PathOf(from)}' can't be dragged");
                return;
            }
            ev.pointerDrag = dragged;
            Handlers<IBeginDragHandler>(dragged, out _).ForEach(h => h.OnBeginDrag(ev));
            RunFrames(1);
            ev.position = to.transform.position;
            Handlers<IDragHandler>(dragged, out _).ForEach(h => h.OnDrag(ev));
            RunFrames(1);
            Handlers<IDropHandler>(to, out _).ForEach(h => h.OnDrop(ev));
            Handlers<IEndDragHandler>(dragged, out _).ForEach(h => h.OnEndDrag(ev));
        }

        static Texture2D Shown(GameObject go, out Rect rect)
        {
            Sprite sprite = go.GetComponent<Image>()?.sprite;
            rect = sprite?.rect ?? default;
            return sprite?.texture;
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\r", "").Replace("\n", "\\n") + "\"";

        static string Label(GameObject go)
        {
            Component text = go.GetComponentsInChildren<Component>().FirstOrDefault(c => c is Text || c is TMPro.TextMeshProUGUI);
            // A disabled text isn't drawn, so the element shows no label.
            return text is Behaviour { enabled: false } ? null : text is Text t ? t.text : (text as TMPro.TextMeshProUGUI)?.text;
        }

        /// <summary>Lists every active UI element of the loaded scenes: path, kind, text or value, interactable.</summary>
        static void PrintScreen()
        {
            var sb = new StringBuilder();
            foreach (GameObject go in LoadedRoots().SelectMany(r => Engine.Tree(r, false)))
            {
                string path = PathOf(go);
                bool inSelectable = go.transform.parentField != null && go.transform.parentField.gameObject.GetComponentInParent<Selectable>() != null;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is Behaviour b && !b.enabled)
                    {
                        continue;
                    }
                    string line = c switch
                    {
                        Button button => $"Button {Quote(Label(go))}" + Tint(button.image),
                        Toggle toggle => $"Toggle {(toggle.isOn ? "on" : "off")} {Quote(Label(go))}",
                        Slider slider => $"Slider {slider.value.ToString(CultureInfo.InvariantCulture)} [{slider.minValue}..{slider.maxValue}]",
                        InputField field => $"InputField {Quote(field.text)}",
                        Dropdown d => $"Dropdown {d.value} {Quote(d.options.Count > d.value ? d.options[d.value].text : "")} [{string.Join("|", d.options.Select(o => o.text))}]",
                        Text text when !inSelectable && !string.IsNullOrWhiteSpace(text.text) => $"Text {Quote(text.text)}",
                        TMPro.TextMeshProUGUI tmp when !inSelectable && !string.IsNullOrWhiteSpace(tmp.text) => $"Text {Quote(tmp.text)}",
                        Image image when image.sprite != null && go.GetComponent<Selectable>() == null => $"Image {image.sprite.rect.width}x{image.sprite.rect.height} {image.sprite.name}{Tint(image)}",
                        Animator animator when animator.parameters.Count > 0 => $"Animator {animator.Describe()}",
                        _ => null,
                    };
                    if (line != null)
                    {
                        bool off = c is Selectable s && !s.interactable;
                        sb.AppendLine($"{path}  {line}{(off ? "  (disabled)" : "")}");
                    }
                }
            }
            Engine.Print(sb.ToString().TrimEnd());
        }

        static string Tint(Graphic g) => g == null || ((Color32)g.color).ToString() == "#FFFFFF" ? "" : $" color={g.color}";
    }

    /// <summary>Minimal PNG encoder (RGBA, 8 bit, zlib through ZLibStream).</summary>
    static class Png
    {
        internal static byte[] Encode(Texture2D tex, Rect rect)
        {
            int x0 = (int)rect.x, y0 = (int)rect.y, w = (int)rect.width, h = (int)rect.height;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + w * 4];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = tex.GetPixel(x0 + x, y0 + y);
                        row[1 + x * 4] = c.r;
                        row[2 + x * 4] = c.g;
                        row[3 + x * 4] = c.b;
                        row[4 + x * 4] = c.a;
                    }
                    z.Write(row);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, w);
            BigEndian(header, 4, h);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            BigEndian(b, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
                }
            }
            BigEndian(b, 8 + data.Length, (int)~crc);
            s.Write(b);
        }
    }
}
