// Stand-in for Xamarin.Essentials.Preferences (off a device the package throws): kept in $SAFENOTES_DATA/preferences.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike Essentials, this stub has no ContainsKey, Remove or Clear, no double or float
    /// overloads and no sharedName overloads, so a key is removed only by setting a null string.
    /// </summary>
    public static class Preferences
    {
        private static readonly object Gate = new object();
        private static readonly DataContractJsonSerializer Json = new DataContractJsonSerializer(
            typeof(Dictionary<string, string>), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });

        private static string FilePath => Path.Combine(Android.AndroidStandIn.DataFolder, "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return Read(key) ?? defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            return bool.TryParse(Read(key), out var value) ? value : defaultValue;
        }

        public static int Get(string key, int defaultValue)
        {
            return int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public static long Get(string key, long defaultValue)
        {
            return long.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        // Kept as DateTime.ToBinary, as Essentials does.
        public static DateTime Get(string key, DateTime defaultValue)
        {
            return long.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? DateTime.FromBinary(value) : defaultValue;
        }

        // Setting null removes the key.
        public static void Set(string key, string value)
        {
            Write(key, value);
        }

        public static void Set(string key, bool value)
        {
            Write(key, value.ToString());
        }

        public static void Set(string key, int value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Set(string key, long value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Set(string key, DateTime value)
        {
            Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
        }

        private static string Read(string key)
        {
            lock (Gate)
            {
                return Load(FilePath).TryGetValue(key, out var value) ? value : null;
            }
        }

        private static void Write(string key, string value)
        {
            lock (Gate)
            {
                var path = FilePath;
                var values = Load(path);
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = File.Create(path))
                {
                    Json.WriteObject(stream, values);
                }
            }
        }

        private static Dictionary<string, string> Load(string path)
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            using (var stream = File.OpenRead(path))
            {
                return (Dictionary<string, string>)Json.ReadObject(stream);
            }
        }
    }
}
