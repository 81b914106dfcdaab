// Stand-in for Unity's core statics (engine not rebuilt): Time, Debug, Application, PlayerPrefs, Input, Screen,
// and the script attributes. Time moves by the host's fixed step; Input and Screen read what the host sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time, deltaTime, unscaledTime, unscaledDeltaTime, realtimeSinceStartup, timeSinceLevelLoad;
		public static float timeScale = 1f;
		public static int frameCount;
		/// <summary>
		/// Setting fixedDeltaTime is ignored, and reading it gives the host's frame step; in Unity
		/// the assignment changes the physics step.
		/// </summary>
		public static float fixedDeltaTime { get { return Host.frameTime; } set { } }
		public static float fixedTime { get { return time; } }
		internal static void Advance(float step)
		{
			frameCount++;
			// realtimeSinceStartup moves by the fixed step like the other clocks, where Unity
			// reports wall-clock time since startup.
			unscaledDeltaTime = step; unscaledTime += step; realtimeSinceStartup += step;
			deltaTime = step * timeScale; time += deltaTime; timeSinceLevelLoad += deltaTime;
		}
		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = 0; timeScale = 1; frameCount = 0; }
	}

	public static class Debug
	{
		public static bool isDebugBuild = true;
		static void Write(string kind, object message)
		{
			string line = kind + message;
			lock (Host.log) { if (Host.log.Count > 20000) Host.log.RemoveRange(0, 10000); Host.log.Add(line); }
			if (Host.echoLog) Console.WriteLine(line);
		}
		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception e) { Write("Exception: ", e); }
		public static void Break() { }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}

	public enum RuntimePlatform { LinuxPlayer = 13, WindowsPlayer = 2, Android = 11, IPhonePlayer = 8 }
	public enum SystemLanguage { English = 10 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool isPlaying = true, isEditor = false, isMobilePlatform = false;
		/// <summary>
		/// The version is fixed at 1.0, where Unity returns the project's application version.
		/// </summary>
		public static string version = "1.0";
		public static string persistentDataPath { get { Directory.CreateDirectory(Host.dataPath); return Host.dataPath; } }
		public static int loadedLevel { get { return Host.loadedLevel; } }
		// Loads the scene that the host registered for the index at the end of this frame.
		public static void LoadLevel(int index) { Host.LoadLevel(index); }
		public static void LoadLevel(string name) { Host.LoadLevel(name); }
		/// <summary>
		/// Quit does nothing here; in a Unity player it closes the application.
		/// </summary>
		public static void Quit() { }
		/// <summary>
		/// OpenURL only logs the address here, where Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}

	// PlayerPrefs kept in a file in the data folder, read again whenever that folder changes.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string loadedFrom;
		static Dictionary<string, string> Prefs
		{
			get
			{
				string file = File;
				if (prefs == null || loadedFrom != file)
				{
					loadedFrom = file;
					prefs = new Dictionary<string, string>();
					if (System.IO.File.Exists(file))
						foreach (var line in System.IO.File.ReadAllLines(file))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0) prefs[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
						}
				}
				return prefs;
			}
		}
		static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static string Get(string key) { string v; return Prefs.TryGetValue(key, out v) ? v : null; }
		/// <summary>
		/// Each Set, DeleteKey and DeleteAll writes the whole file at once, where Unity keeps
		/// changes in memory until Save is called or the application quits.
		/// </summary>
		static void Set(string key, string value) { Prefs[key] = value; Save(); }

		public static void SetInt(string key, int value) { Set(key, "i" + value); }
		public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s" + value); }
		public static int GetInt(string key, int defaultValue = 0) { var v = Get(key); return v != null && v[0] == 'i' ? int.Parse(v.Substring(1)) : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { var v = Get(key); return v != null && v[0] == 'f' ? float.Parse(v.Substring(1), System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { var v = Get(key); return v != null && v[0] == 's' ? v.Substring(1) : defaultValue; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		public static void Save()
		{
			System.IO.File.WriteAllLines(File, Prefs.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
		}
	}

	public enum KeyCode
	{
		None = 0, C = 99, H = 104, P = 112, Q = 113, V = 118, X = 120,
		Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Keypad9 = 265,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F6 = 287, F11 = 292, F12 = 293, LeftAlt = 308,
	}
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static List<Touch> touches = new List<Touch>();
		public static Vector3 mousePosition;
		public static bool multiTouchEnabled = true;

		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
		public static bool GetMouseButton(int b) { return mouseHeld[b]; }
		public static bool GetMouseButtonDown(int b) { return mouseDown[b]; }
		public static bool GetMouseButtonUp(int b) { return mouseUp[b]; }
		public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }
		public static float GetAxisRaw(string name) { return Mathf.Round(GetAxis(name)); }
		public static void ResetInputAxes() { axes.Clear(); held.Clear(); }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int i) { return touches[i]; }

		// Host side: what a player does between two frames.
		public static void PressKey(KeyCode k) { held.Add(k); down.Add(k); }
		public static void ReleaseKey(KeyCode k) { held.Remove(k); up.Add(k); }
		public static void SetMouseButton(int b, bool pressed) { if (pressed) mouseDown[b] = true; else mouseUp[b] = true; mouseHeld[b] = pressed; }
		public static void SetAxis(string name, float value) { axes[name] = value; }
		public static void SetTouches(params Touch[] list) { touches = list.ToList(); }
		internal static void EndFrame() { down.Clear(); up.Clear(); mouseDown = new bool[3]; mouseUp = new bool[3]; }
		internal static void Reset() { held.Clear(); axes.Clear(); touches.Clear(); mouseHeld = new bool[3]; EndFrame(); mousePosition = Vector3.zero; }
	}

	public static class Screen
	{
		/// <summary>
		/// Width and height stay at 1280 by 720 unless the host assigns them; Unity's read-only
		/// properties report the real window size.
		/// </summary>
		public static int width = 1280, height = 720;
		public static float dpi = 96;
		public static int sleepTimeout;
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	public class HideInInspector : Attribute { }
	/// <summary>
	/// The limits are dropped here; Unity's RangeAttribute keeps them in its min and max fields.
	/// </summary>
	public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
	public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type type) { m_Type0 = type; }
		public RequireComponent(Type type, Type type2) { m_Type0 = type; m_Type1 = type2; }
		public RequireComponent(Type type, Type type2, Type type3) { m_Type0 = type; m_Type1 = type2; m_Type2 = type3; }
	}
}
