// Stand-in for the Unity engine's runtime services: Time, Input, Screen, Application, Debug,
// Random, Camera (orthographic), audio (silent), Texture2D (nothing is rendered, so a read texture
// stays black; EncodeToPNG writes a real PNG of its size) and Resources (reads NAME.txt from the
// Resources folder beside the program).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float delta)
        {
            frameCount++;
            deltaTime = delta;
            // fixedDeltaTime follows each frame's delta here; in Unity it is a fixed, settable
            // interval that defaults to 0.02 seconds.
            fixedDeltaTime = delta;
            time += delta;
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = 0f;
            deltaTime = 0f;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        JoystickButton7 = 357
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;

        public Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            this.fingerId = fingerId;
            this.position = position;
            this.phase = phase;
        }
    }

    public static class Input
    {
        private static Touch[] touches = new Touch[0];
        private static List<KeyCode> keys = new List<KeyCode>();

        public static int touchCount { get { return touches.Length; } }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key);
        }

        internal static void Set(Touch[] frameTouches, List<KeyCode> frameKeys)
        {
            touches = frameTouches;
            keys = frameKeys;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 480;
        public static int height { get; private set; } = 854;
        public static int sleepTimeout { get; set; }

        /// <summary>
        /// The fullscreen argument is ignored; Unity applies it along with the size.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        /// <summary>
        /// Set by the host; Unity's own is read-only.
        /// </summary>
        public static string persistentDataPath { get; set; } = "SaveData";

        public static bool isQuitting { get; internal set; }

        public static void Quit()
        {
            // Only a flag is set and the program keeps running; Unity's Quit closes the player.
            isQuitting = true;
        }

        public static void OpenURL(string url)
        {
            // The URL is only printed; Unity hands it to the system to open.
            Console.WriteLine("Open URL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    public static class Random
    {
        private static int currentSeed = Environment.TickCount;
        private static System.Random generator = new System.Random(currentSeed);

        public static int seed
        {
            get { return currentSeed; }
            set
            {
                currentSeed = value;
                generator = new System.Random(value);
            }
        }

        /// <summary>
        /// The upper bound is exclusive; an empty range gives min.
        /// </summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : generator.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            // NextDouble stays below 1, so max is never returned; Unity's float Range includes
            // max.
            return min + (float)generator.NextDouble() * (max - min);
        }
    }

    /// <summary>
    /// An orthographic camera looking down the z axis, its view orthographicSize high on each side
    /// of its position.
    /// </summary>
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        /// <summary>
        /// The orthographic field is not consulted, so this maps as orthographic even when it is
        /// false, where Unity would project in perspective. The z returned is the input z
        /// unchanged, whereas Unity treats it as a distance in front of the camera and adds it to
        /// the camera's z.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var unitsPerPixel = orthographicSize * 2f / Screen.height;
            var centre = transform.position;
            return new Vector3(centre.x + (position.x - Screen.width / 2f) * unitsPerPixel, centre.y + (position.y - Screen.height / 2f) * unitsPerPixel, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var pixelsPerUnit = Screen.height / (orthographicSize * 2f);
            var centre = transform.position;
            return new Vector3(Screen.width / 2f + (position.x - centre.x) * pixelsPerUnit, Screen.height / 2f + (position.y - centre.y) * pixelsPerUnit, position.z - centre.z);
        }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Silent: it keeps the settings and plays nothing.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public int priority;
        public AudioClip clip;
        public bool loop;

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void PlayOneShot(AudioClip oneShot)
        {
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture2D : Object
    {
        private readonly int width;
        private readonly int height;

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        /// <summary>
        /// A black RGB image of the texture's size: signature, IHDR, one zlib IDAT, IEND.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            var raw = new byte[(width * 3 + 1) * height];
            byte[] compressed;
            using (var buffer = new MemoryStream())
            {
                using (var zlib = new ZLibStream(buffer, CompressionLevel.Optimal))
                    zlib.Write(raw, 0, raw.Length);
                compressed = buffer.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var header = new byte[13];
                WriteInt(header, 0, width);
                WriteInt(header, 4, height);
                header[8] = 8;
                header[9] = 2;
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (var i = 0; i < 4; i++)
                chunk[4 + i] = (byte)type[i];
            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (var i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteInt(chunk, data.Length + 8, (int)~crc);
            stream.Write(chunk, 0, chunk.Length);
        }

        private static void WriteInt(byte[] target, int offset, int value)
        {
            target[offset] = (byte)(value >> 24);
            target[offset + 1] = (byte)(value >> 16);
            target[offset + 2] = (byte)(value >> 8);
            target[offset + 3] = (byte)value;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Reads Resources/PATH.txt beside the program as a TextAsset; null when there is none.
        /// </summary>
        public static Object Load(string path)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }
    }
}
