// Engine stand-in (not Unity): Debug, Application, SystemInfo, Screen, Input, PlayerPrefs (kept in a
// file) and Resources (assets registered by path, text assets read from the Resources folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every line logged, for tests to read.</summary>
        public static readonly List<string> messages = new List<string>();

        static void Write(string level, object message)
        {
            string line = level + message;
            lock (messages) messages.Add(line);
            Console.WriteLine(line);
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
    }

    public static class Application
    {
        /// <summary>Every URL the game asked to open.</summary>
        public static readonly List<string> openedUrls = new List<string>();

        public static void Quit() { PlayerLoop.Quit(); }

        /// <summary>
        /// The URL is only recorded and logged. Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
            Debug.Log("Open URL: " + url);
        }
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName { get { return "engine stand-in (" + Environment.OSVersion.Platform + ")"; } }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, writable numbers. Unity's Screen.width and height are read-only and
        /// follow the real display.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public enum KeyCode { None, Escape }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Fed from outside (the host or a test); what is fed holds for the whole next frame.</summary>
    public static class Input
    {
        static HashSet<KeyCode> keysUp = new HashSet<KeyCode>(), nextKeysUp = new HashSet<KeyCode>();
        static Touch[] currentTouches = new Touch[0], nextTouches = new Touch[0];
        static (bool down, bool held, bool up) mouse, nextMouse;

        public static Vector3 mousePosition;
        public static Touch[] touches { get { return currentTouches; } }
        public static int touchCount { get { return currentTouches.Length; } }
        public static Touch GetTouch(int index) { return currentTouches[index]; }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
        /// <summary>
        /// Only button 0 ever reports a press in this stub. Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouse.down; }
        public static bool GetMouseButton(int button) { return button == 0 && (mouse.held || mouse.down); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouse.up; }

        /// <summary>A key released during the next frame.</summary>
        public static void PressKey(KeyCode key) { nextKeysUp.Add(key); }

        /// <summary>The mouse over the next frame: pressed, held or released at a screen point.</summary>
        public static void SetMouse(Vector3 position, bool down, bool held, bool up)
        {
            mousePosition = position;
            nextMouse = (down, held, up);
        }

        /// <summary>The touches of the next frame.</summary>
        public static void SetTouches(params Touch[] frameTouches) { nextTouches = frameTouches; }

        internal static void NextFrame()
        {
            keysUp = nextKeysUp;
            nextKeysUp = new HashSet<KeyCode>();
            currentTouches = nextTouches;
            nextTouches = new Touch[0];
            mouse = nextMouse;
            nextMouse = default;
        }
    }

    /// <summary>Kept in a JSON file, so a second start finds what the first saved.</summary>
    public static class PlayerPrefs
    {
        static string path = Path.Combine(AppContext.BaseDirectory, "playerprefs.json");
        static Dictionary<string, string> values;

        /// <summary>Points the store at a file (a test gives a fresh one).</summary>
        public static void UseFile(string file)
        {
            path = file;
            values = null;
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Every set rewrites the whole file at once. Unity keeps changes in memory until Save
            // or quit.
            Save();
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void Save() { File.WriteAllText(path, JsonSerializer.Serialize(Values)); }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Sprite : Object { }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Sprite> placeholders = new Dictionary<string, Sprite>();

        /// <summary>The host registers what Unity would find under a Resources folder.</summary>
        public static void Register(string path, Object asset) { assets[path] = asset; }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            if (assets.TryGetValue(path, out var asset))
            {
                if (type.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            }
            if (type == typeof(TextAsset))
            {
                // A missing Resources subfolder makes Directory.GetFiles throw here. Unity's
                // Resources.Load returns null instead.
                string file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path)), Path.GetFileName(path) + ".*").FirstOrDefault();
                return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            // A sprite that is not registered gives a placeholder. Unity returns null.
            if (type == typeof(Sprite)) return Placeholder(path);
            return null;
        }

        /// <summary>A sprite sheet; missing art gives blank placeholder frames.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = assets.Where(a => a.Key == path || a.Key.StartsWith(path + "/")).Select(a => a.Value).OfType<T>().ToArray();
            if (found.Length > 0 || typeof(T) != typeof(Sprite)) return found;
            return new[] { Placeholder(path + "_0"), Placeholder(path + "_1") }.Cast<T>().ToArray();
        }

        static Sprite Placeholder(string path)
        {
            if (!placeholders.TryGetValue(path, out var sprite)) placeholders[path] = sprite = new Sprite { name = path };
            return sprite;
        }
    }
}
