// Stand-in for UnityEngine.Application, RuntimePlatform, NetworkReachability, SystemLanguage, SystemInfo and Screen:
// a fixed Android-like device; persistentDataPath from CATCAFE_PERSISTENT_DATA_PATH; Quit sets EngineStandIn.QuitRequested.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>Settable by the host/tests; Unity reads it from the build settings.</summary>
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.catcafe.game";
        /// <summary>
        /// Fixed to Android in this stub, unlike Unity, which reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Read from CATCAFE_PERSISTENT_DATA_PATH or a CatCafe folder under local application data,
        /// and created on every read; Unity picks its own folder for each platform.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("CATCAFE_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CatCafe");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// Only prints the URL here; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);

        /// <summary>
        /// Returns to the caller in this stub; Unity's player shuts down.
        /// </summary>
        public static void Quit()
        {
            Engine.Broadcast("OnApplicationQuit");
            EngineStandIn.QuitRequested = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            // As in Unity, an exception in a log handler is printed and the program goes on.
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in a log handler: " + e);
            }
        }

        internal static void ResetCallbacks()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
        }
    }

    public static class SystemInfo
    {
        static string s_Id;
        /// <summary>A stable id for this machine and data folder (Unity's is per device).</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_Id != null) return s_Id;
                var f = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(f)) File.WriteAllText(f, Guid.NewGuid().ToString("N"));
                return s_Id = File.ReadAllText(f).Trim();
            }
        }
        public static string deviceModel => "Headless";

        internal static void Reset() => s_Id = null;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }
}
