// Stand-in for UnityEngine's services: Time (simulated), Debug (to the console), PlayerPrefs (kept in one file),
// Resources (placeholders and the data files under Resources/), Application, Screen, SystemInfo, Input, the
// inspector attributes and the yield instructions that coroutines wait on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class Time
	{
		public static float time, deltaTime, unscaledTime, timeScale = 1f;
		public static int frameCount;
		/// <summary>
		/// This follows unscaledTime here, while Unity's value keeps counting real time, even
		/// within a frame.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
	}

	public static class Debug
	{
		public static event Action<string> logged;
		static void Write(string line) { Console.WriteLine(line); logged?.Invoke(line); }
		public static void Log(object message) { Write(message?.ToString() ?? "Null"); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogException(Exception exception) { Write("Exception: " + exception); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		/// <summary>The file that holds the prefs: PLAYERPREFS_FILE, else PlayerPrefs.json in the working folder.</summary>
		public static string FilePath { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
					{
						var entry = p.Value.EnumerateObject().First();
						values[p.Name] = entry.Name == "int" ? entry.Value.GetInt32() : entry.Name == "float" ? entry.Value.GetSingle() : (object)entry.Value.GetString();
					}
				return values;
			}
		}

		/// <summary>Reads the file again at the next access (a new start of the player).</summary>
		internal static void Reload() { values = null; }

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }

		public static void Save()
		{
			var doc = Values.ToDictionary(p => p.Key, p => new Dictionary<string, object> { [p.Value is int ? "int" : p.Value is float ? "float" : "string"] = p.Value });
			File.WriteAllText(FilePath, JsonSerializer.Serialize(doc, new JsonSerializerOptions { WriteIndented = true }));
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; } = "";
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly Dictionary<Type, JsonElement?> savedFields = new Dictionary<Type, JsonElement?>();
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

		/// <summary>The folder of the game's data files (src/Resources, copied beside the program).</summary>
		public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		internal static void Reset() { loaded.Clear(); PlayerPrefs.Reload(); }

		static string TextFile(string path)
		{
			foreach (var ext in new[] { ".txt", ".xml", ".json", ".bytes", ".csv" })
				if (File.Exists(Path.Combine(Folder, path + ext))) return File.ReadAllText(Path.Combine(Folder, path + ext));
			return null;
		}

		public static Object Load(string path) { return Load(path, TextFile(path) != null ? typeof(TextAsset) : typeof(GameObject)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		/// <summary>
		/// A path with no file still yields a new placeholder object for every type but TextAsset.
		/// Unity's Resources.Load returns null when no asset exists at the path.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			string key = type.Name + ":" + path;
			if (loaded.TryGetValue(key, out var found) && found) return found;
			string name = path.Split('/').Last();
			Object asset;
			if (type == typeof(TextAsset))
			{
				string text = TextFile(path);
				if (text == null) return null;
				asset = new TextAsset { text = text, name = name };
			}
			else if (type == typeof(GameObject) || type == typeof(Object)) asset = new GameObject(name, true) { isPlaceholder = true };
			else if (typeof(Component).IsAssignableFrom(type)) asset = new GameObject(name, true) { isPlaceholder = true }.GetComponent(type);
			else { asset = (Object)Activator.CreateInstance(type, true); asset.name = name; }
			return loaded[key] = asset;
		}

		/// <summary>Applies the fields that the scene or prefab held for this component: Resources/TYPE.json maps an
		/// object's name ("*" for every object) to field values.</summary>
		internal static void ApplySavedFields(Component c)
		{
			var type = c.GetType();
			if (!savedFields.TryGetValue(type, out var doc))
			{
				string file = Path.Combine(Folder, type.Name + ".json");
				savedFields[type] = doc = File.Exists(file) ? JsonDocument.Parse(File.ReadAllText(file)).RootElement.Clone() : (JsonElement?)null;
			}
			if (doc == null) return;
			string objectName = c.gameObject.name.Replace("(Clone)", "").Trim();
			string parentName = c.transform.parent == null ? "" : c.transform.parent.gameObject.name + "/";
			foreach (var key in new[] { "*", objectName, parentName + objectName })
				if (doc.Value.TryGetProperty(key, out var values))
					foreach (var p in values.EnumerateObject())
					{
						var field = Engine.OwnFields(type).FirstOrDefault(f => f.Name == p.Name);
						if (field == null) { Debug.LogError("Resources/" + type.Name + ".json: no field " + p.Name); continue; }
						field.SetValue(c, Convert(p.Value, field.FieldType, c));
					}
		}

		static object Convert(JsonElement value, Type type, Component owner)
		{
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				string childName = value.GetString();
				var go = owner.transform.Find(childName)?.gameObject;
				if (go == null)
				{
					go = new GameObject(childName, owner.gameObject.isAsset) { isPlaceholder = true };
					go.transform.SetParent(owner.transform, false);
				}
				if (type == typeof(GameObject)) return go;
				return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.GetComponent(type);
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				var asset = (Object)Activator.CreateInstance(type, true);
				asset.name = value.GetString();
				return asset;
			}
			if (type.IsArray && value.ValueKind == JsonValueKind.Array)
			{
				var items = value.EnumerateArray().ToList();
				var array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) array.SetValue(Convert(items[i], type.GetElementType(), owner), i);
				return array;
			}
			return JsonSerializer.Deserialize(value.GetRawText(), type, options);
		}
	}

	public enum SystemLanguage { Arabic, English, French, Indonesian, Portuguese, Spanish, Unknown }

	public static class Application
	{
		/// <summary>The device's language: SYSTEM_LANGUAGE (a SystemLanguage name), else Unknown, as the stand-in device can't tell.</summary>
		public static SystemLanguage systemLanguage = Enum.TryParse(Environment.GetEnvironmentVariable("SYSTEM_LANGUAGE"), out SystemLanguage language) ? language : SystemLanguage.Unknown;
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "ludo-persistent-data");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		/// <summary>
		/// Only logs the address. Unity opens it in the device's browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		/// <summary>
		/// No image file is written, unlike Unity, which saves a PNG under the given name.
		/// </summary>
		public static void CaptureScreenshot(string filename) { Debug.Log("Application.CaptureScreenshot: " + filename + " (nothing is drawn)"); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadScene(name); }
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed size that nothing here changes. Unity reports the real screen.
		/// </summary>
		public static int width = 1080, height = 1920;
		public static float dpi = 420f;
		public static int sleepTimeout;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }
	public enum NPOTSupport { None, Restricted, Full }

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed id unless DEVICE_ID is set. Unity gives each device its own identifier.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return Environment.GetEnvironmentVariable("DEVICE_ID") ?? "stand-in-device-0001"; } }
		public static string deviceName = "Stand-in device";
		public static string deviceModel = "Stand-in model";
		public static string operatingSystem = "Android OS (stand-in)";
		public static OperatingSystemFamily operatingSystemFamily = OperatingSystemFamily.Other;
		public static string processorType = "stand-in";
		public static int processorFrequency = 2000, processorCount = 2, systemMemorySize = 4096, graphicsMemorySize = 1024;
		public static string graphicsDeviceName = "none", graphicsDeviceVendor = "none", graphicsDeviceVersion = "none";
		public static int graphicsDeviceVendorID, graphicsShaderLevel = 30, maxTextureSize = 4096, supportedRenderTargetCount = 1;
		public static NPOTSupport npotSupport = NPOTSupport.Full;
		public static bool supportsAccelerometer, supportsGyroscope, supportsLocationService, supportsVibration,
			supportsShadows, supportsRenderToCubemap, supportsImageEffects, supportsComputeShaders, supportsInstancing,
			supportsSparseTextures, supports3DTextures;
	}

	public enum KeyCode { None, Escape }
	public enum TouchPhase { Began, Moved, Ended }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position, deltaPosition;
		public int tapCount;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static int downFrame = -1;
		/// <summary>Stand-in only: the key counts as pressed in the next frame.</summary>
		public static void Press(KeyCode key) { down.Add(key); downFrame = Time.frameCount + 1; }
		public static bool GetKeyDown(KeyCode key) { return Time.frameCount == downFrame && down.Contains(key); }
		/// <summary>A fresh start counts frames from 0 again: a key pressed before it is not pressed then.</summary>
		internal static void Reset() { down.Clear(); downFrame = -1; }
		/// <summary>
		/// Never reports a touch, unlike Unity's Input.touches on a touch screen.
		/// </summary>
		public static Touch[] touches { get { return new Touch[0]; } }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		public float progress { get; private set; }
		internal void Finish() { isDone = true; progress = 1f; }
	}
}
