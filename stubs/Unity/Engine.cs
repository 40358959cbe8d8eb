// Stand-in for the rest of the Unity engine that src/ calls: time, device, input, logging,
// PlayerPrefs, Android bridge, audio, JsonUtility, attributes, coroutine waits and scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float time, deltaTime, timeScale = 1f;
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// Here this is a folder in the system temp path, created on each read if missing. Unity
        /// gives a per-application folder kept on the device.
        /// </summary>
        public static string persistentDataPath =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "GamePersistentData")).FullName;

        /// <summary>The host switches this for offline and online.</summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static bool runInBackground;

        public static void Quit() => Player.Quit();
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum FullScreenMode { FullScreenWindow, Windowed }

    public static class Screen
    {
        public static int sleepTimeout;
        public static int width = 1920, height = 1080;
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;

        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;

        /// <summary>
        /// Width, height and mode change at once here. In Unity, a resolution switch takes effect
        /// when the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
        }
    }

    public class Display
    {
        public static readonly Display main = new Display();
        public int systemWidth = 1920, systemHeight = 1080;
    }

    public enum KeyCode { Escape, F11, KeypadEnter, Return }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Player.keysDown.Contains(key);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This is the lowercase hex SHA-1 of the machine name, so it stays the same on one
        /// machine. Unity takes its identifier from the device platform.
        /// </summary>
        public static readonly string deviceUniqueIdentifier =
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }

    /// <summary>src/ only deletes a key and never writes one, so there is nothing to hold.</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which removes the key from the stored preferences.
        /// </summary>
        public static void DeleteKey(string key) { }

        public static void Save() { }
    }

    /// <summary>No Android here: each call is logged and gives the default; an object field
    /// gives another such object, so a chain of calls is logged to its end.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject() { }

        public T GetStatic<T>(string field)
        {
            Debug.Log("AndroidJavaObject.GetStatic " + field + " (no Android here)");
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default;
        }

        public T Call<T>(string method, params object[] args)
        {
            Debug.Log("AndroidJavaObject.Call " + method + " (no Android here)");
            return default;
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }

    public class AudioClip : Object { }

    /// <summary>No sound device: Play, PlayOneShot and Stop are logged.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log("[sound] play " + clip?.name);
        }

        public void PlayOneShot(AudioClip oneShot) => Debug.Log("[sound] one shot " + oneShot.name);

        public void Stop()
        {
            isPlaying = false;
            Debug.Log("[sound] stop " + name);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);

        static void Write(string level, object message)
        {
            lock (Player.log)
            {
                Player.log.Add(level + message);
                Console.WriteLine(level + message);
            }
        }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        /// <summary>
        /// NextDouble is always below 1, so max itself never comes back here. Unity's float Range
        /// can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    /// <summary>Over Newtonsoft.Json, on public and [SerializeField] fields; an absent key leaves
    /// its field at the default.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        internal volatile bool done;

        public bool isDone => done;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Player.LoadScene(sceneName);
    }
}
