// Stand-in for the Firebase Remote Config SDK: values are the defaults the code registers,
// overridden, once a fetch is activated, by a local settings file: a flat JSON object of
// key -> value whose path comes from FIREBASE_REMOTE_CONFIG_FILE (no variable or no file: defaults only).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.RemoteConfig
{
    public static class FirebaseRemoteConfig
    {
        static readonly object Gate = new object();
        static Dictionary<string, string> defaults = new Dictionary<string, string>();
        static Dictionary<string, string> fetched;
        static Dictionary<string, string> active = new Dictionary<string, string>();

        public static void SetDefaults(IDictionary<string, object> defaultValues)
        {
            var values = new Dictionary<string, string>();
            foreach (var pair in defaultValues)
            {
                values[pair.Key] = ToText(pair.Value);
            }
            lock (Gate)
            {
                defaults = values;
            }
        }

        // Reads the settings file now; the values take effect at ActivateFetched.
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            var values = ReadSettingsFile();
            lock (Gate)
            {
                fetched = values;
            }
            return Task.CompletedTask;
        }

        // True when a fetch was waiting and is now the active set.
        public static bool ActivateFetched()
        {
            lock (Gate)
            {
                if (fetched == null)
                {
                    return false;
                }
                active = fetched;
                fetched = null;
                return true;
            }
        }

        public static ConfigValue GetValue(string key)
        {
            lock (Gate)
            {
                string text;
                if (active.TryGetValue(key, out text) || defaults.TryGetValue(key, out text))
                {
                    return new ConfigValue(text);
                }
            }
            return new ConfigValue(string.Empty);
        }

        static Dictionary<string, string> ReadSettingsFile()
        {
            var values = new Dictionary<string, string>();
            string path = Environment.GetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return values;
            }
            using (var document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (var property in document.RootElement.EnumerateObject())
                {
                    values[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                }
            }
            Debug.Log("Firebase Remote Config: fetched " + values.Count + " values from " + path);
            return values;
        }

        static string ToText(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    // One Remote Config value, kept as text and converted on each read; text that does not
    // convert reads as 0 or false, as a missing key does.
    public sealed class ConfigValue
    {
        readonly string text;

        internal ConfigValue(string text)
        {
            this.text = text;
        }

        public string StringValue
        {
            get { return text; }
        }

        public long LongValue
        {
            get
            {
                long result;
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }
                return (long)DoubleValue;
            }
        }

        public double DoubleValue
        {
            get
            {
                double result;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }
                return 0;
            }
        }

        public bool BooleanValue
        {
            get
            {
                switch (text.Trim().ToLowerInvariant())
                {
                    case "1":
                    case "true":
                    case "t":
                    case "yes":
                    case "y":
                    case "on":
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
