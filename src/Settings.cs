/*
 * Reads and writes the app's settings as keys of one JSON object in settings.json under the
 * Personal folder. Each getter re-reads and parses the whole file and falls back to its default
 * when the file or the key is absent. Each setter reads the file, replaces one key and writes the
 * whole object back. One lock keeps these read-modify-write steps from interleaving within this
 * process.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace TeltaRen
{
    /// <summary>
    /// The app's saved settings, kept as a small JSON file in the Personal folder so that they
    /// outlive a restart.
    /// </summary>
    public static class Settings
    {
        static readonly object fileLock = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "settings.json");

        /// <summary>
        /// This is parsed anew on every access, with no cache, so the next Get sees a value written
        /// by Set.
        /// </summary>
        static JObject Values => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        static T Get<T>(string key, T defaultValue)
        {
            lock (fileLock)
            {
                JToken value = Values[key];
                return value == null ? defaultValue : value.ToObject<T>();
            }
        }

        static void Set(string key, object value)
        {
            lock (fileLock)
            {
                JObject values = Values;
                values[key] = new JValue(value);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, values.ToString());
            }
        }

        public static string UserName { get => Get(nameof(UserName), string.Empty); set => Set(nameof(UserName), value); }
        public static string Password { get => Get(nameof(Password), string.Empty); set => Set(nameof(Password), value); }
        public static string GUID { get => Get(nameof(GUID), string.Empty); set => Set(nameof(GUID), value); }
        public static string FirstName { get => Get(nameof(FirstName), string.Empty); set => Set(nameof(FirstName), value); }
        public static string LastName { get => Get(nameof(LastName), string.Empty); set => Set(nameof(LastName), value); }
        public static string Language { get => Get(nameof(Language), "nl"); set => Set(nameof(Language), value); }
        /// <summary>
        /// LoggedIn is kept as text with the default "false", not as a bool like OfflineRead.
        /// </summary>
        public static string LoggedIn { get => Get(nameof(LoggedIn), "false"); set => Set(nameof(LoggedIn), value); }
        public static bool OfflineRead { get => Get(nameof(OfflineRead), false); set => Set(nameof(OfflineRead), value); }
    }
}
