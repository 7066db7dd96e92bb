// Stands in for the Unity engine's static services that src/ calls: Application, Screen, Time, Input,
// PlayerPrefs, Resources, Debug, Random and AudioListener. The host sets the screen size, bundle id and
// data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        public static int loadedLevel { get; internal set; } = -1;

        public static string persistentDataPath { get; set; }

        public static string bundleIdentifier { get; set; }

        public static void LoadLevel(int index)
        {
            Host.levelToLoad = index;
        }

        public static void LoadLevel(string name)
        {
            // A name not in the build gives -1, so nothing loads and nothing is logged, whereas
            // Unity logs an error.
            Host.levelToLoad = Host.scenes.FindIndex(scene => scene.Key == name);
        }

        public static void Quit()
        {
            Console.WriteLine("[Application] Quit");
            Host.quitAsked = true;
        }

        public static void OpenURL(string url)
        {
            // This only prints the URL; Unity opens it in the system browser.
            Console.WriteLine("[Application] OpenURL " + url);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key)
        {
            return Host.keys.Contains(key);
        }
    }

    /// <summary>Kept as `key=value` lines in a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        static Dictionary<string, int> Read()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, int>();
            return File.ReadAllLines(FilePath).Select(line => line.Split('='))
                .ToDictionary(kv => kv[0], kv => int.Parse(kv[1]));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Read().TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            // Each SetInt rewrites the file at once, whereas Unity keeps prefs in memory until
            // PlayerPrefs.Save or quit.
            File.WriteAllLines(FilePath, prefs.Select(kv => kv.Key + "=" + kv.Value));
        }
    }

    /// <summary>
    /// Loads an asset from Resources/NAME.asset beside the game assembly: `m_Script` names its class, the
    /// other `name: value` lines set its fields. Loaded once, then the same object is handed out.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object asset;
            if (loaded.TryGetValue(path, out asset))
                return asset;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".asset");
            if (!File.Exists(file))
                return null;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] kv = line.Split(new[] { ':' }, 2);
                string key = kv[0].Trim(), value = kv.Length > 1 ? kv[1].Trim() : string.Empty;
                if (key == "m_Script")
                    asset = (Object)Activator.CreateInstance(typeof(Resources).Assembly.GetType(value));
                else if (key == "m_Name")
                    asset.name = value;
                else if (asset != null && value != string.Empty)
                {
                    FieldInfo field = asset.GetType().GetField(key);
                    if (field != null)
                        field.SetValue(asset, field.FieldType == typeof(bool) ? value == "1"
                            : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
                }
            }
            loaded[path] = asset;
            return asset;
        }

        /// <summary>
        /// This does nothing; Unity frees the assets no longer referenced.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static float Range(float min, float max)
        {
            // NextDouble is below 1, so max is never returned, unlike Unity's float Range, which
            // includes max.
            return min + (float)random.NextDouble() * (max - min);
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
    }
}
