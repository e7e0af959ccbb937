// Stand-in for Unity's static services: time, keyboard input, logging, the application and its
// data folder, PlayerPrefs, JsonUtility and a stand-in display. The console is the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static float frameDelta;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        internal static float unscaledDeltaTime => frameDelta;
        public static float time { get; private set; }

        internal static void BeginFrame(float delta)
        {
            frameDelta = delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
        }
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        RightShift = 303, LeftShift = 304,
    }

    /// <summary>The keyboard as the host hands it in, one frame at a time.</summary>
    public static class Input
    {
        // A Russian letter is typed on the key that carries it in the usual layout.
        private const string Russian = "йцукенгшщзхъфывапролджэячсмитьбюё";
        private const string Latin = "qwertyuiop[]asdfghjkl;'zxcvbnm,.`";
        private static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static string inputString { get; private set; } = "";
        public static bool anyKeyDown => down.Count > 0;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        /// <summary>Host: the player types <paramref name="c"/> in this frame; the key comes up in the next.</summary>
        public static void Type(char c)
        {
            inputString += c;
            char lower = char.ToLowerInvariant(c);
            int index = Russian.IndexOf(lower);
            Press((KeyCode)(index >= 0 ? Latin[index] : lower));
            if (char.IsUpper(c)) Press(KeyCode.LeftShift);
        }

        /// <summary>Host: a key without a character, such as Escape, goes down in this frame.</summary>
        public static void Press(KeyCode key) => down.Add(key);

        internal static void EndFrame()
        {
            up = down;
            down = new HashSet<KeyCode>();
            inputString = "";
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        /// <summary>"Data" beside the running program; saves go beside it and songs into its StreamingAssets.</summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Host: set once the game asks to quit.</summary>
        public static bool quitRequested { get; internal set; }

        public static void Quit() => quitRequested = true;
    }

    /// <summary>Kept in Data/PlayerPrefs.json; Save writes the file.</summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
        }

        private static Store store;
        private static string FilePath => Path.Combine(Application.dataPath, "PlayerPrefs.json");
        private static Store Prefs => store ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();

        public static int GetInt(string key, int defaultValue = 0) => Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Prefs.ints[key] = value;
        public static void SetFloat(string key, float value) => Prefs.floats[key] = value;

        public static void DeleteAll()
        {
            store = new Store();
            File.Delete(FilePath);
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.dataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }

    /// <summary>Public fields only, enums as numbers, as Unity's JsonUtility writes them.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        private static readonly JsonSerializerOptions Pretty = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        public static string ToJson(object obj, bool prettyPrint = false) => JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    public struct RefreshRate
    {
        public double value;
    }

    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    /// <summary>
    /// A stand-in display: three sizes at 60 and 144 Hz, running at 1920 x 1080, 60 Hz. Like the
    /// player, it keeps the last window size and mode between runs, in PlayerPrefs.
    /// </summary>
    public static class Screen
    {
        public static Resolution[] resolutions { get; } = new[] { 60, 144 }
            .SelectMany(hz => new[] { (1280, 720), (1920, 1080), (2560, 1440) }.Select(s => new Resolution { width = s.Item1, height = s.Item2, refreshRateRatio = new RefreshRate { value = hz } }))
            .ToArray();
        public static Resolution currentResolution => resolutions[1];
        public static int width => PlayerPrefs.GetInt("Screen width", 1920);
        public static int height => PlayerPrefs.GetInt("Screen height", 1080);
        public static FullScreenMode fullScreenMode => (FullScreenMode)PlayerPrefs.GetInt("Screen mode", (int)FullScreenMode.FullScreenWindow);

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => SetResolution(width, height, value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            PlayerPrefs.SetInt("Screen width", width);
            PlayerPrefs.SetInt("Screen height", height);
            PlayerPrefs.SetInt("Screen mode", (int)mode);
            Console.WriteLine($"[Screen] {width} x {height}, {mode}");
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
    }

    public class Sprite : Object { }
}
