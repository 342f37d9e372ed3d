// Stand-in for the Unity engine: time, log, preferences, input, resources, sound, animation,
// physics components, gizmos, reflection probes, scenes and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		/// <summary>
		/// Scaled time stands still at 0.
		/// </summary>
		public static float timeScale = 1f;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	/// <summary>
	/// Kept in a file whose path the host sets with Load; Save writes it.
	/// </summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, string> values = new Dictionary<string, string>();
		static string path;

		public static void Load(string file)
		{
			path = file;
			values.Clear();
			if (!File.Exists(file)) return;
			foreach (string line in File.ReadAllLines(file))
			{
				int tab = line.IndexOf('\t');
				if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
			}
		}

		public static void Save()
		{
			// Nothing is written unless Load has set a path, and only Save writes; Unity also
			// saves PlayerPrefs when the application quits.
			if (path != null) File.WriteAllLines(path, values.Select(v => v.Key + "\t" + v.Value));
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { return HasKey(key) ? (int)float.Parse(values[key], CultureInfo.InvariantCulture) : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static float GetFloat(string key, float defaultValue = 0f) { return HasKey(key) ? float.Parse(values[key], CultureInfo.InvariantCulture) : defaultValue; }
		public static void SetFloat(string key, float value) { values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
	}

	public static class Input
	{
		/// <summary>
		/// The phone's tilt, set by the host.
		/// </summary>
		public static Vector3 acceleration;
	}

	public static class Screen
	{
		public static int sleepTimeout;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Application
	{
		/// <summary>
		/// Set by the host; false is the editor.
		/// </summary>
		public static bool isPlaying;
	}

	public static class Resources
	{
		/// <summary>
		/// Reads Resources/path.json beside the program into an object of the type.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (!File.Exists(file)) return null;
			return (Object)JsonSerializer.Deserialize(File.ReadAllText(file), systemTypeInstance, new JsonSerializerOptions { IncludeFields = true });
		}

		/// <summary>
		/// Does nothing here, unlike Unity, where it unloads unreferenced assets and returns an
		/// AsyncOperation.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}

	public class AudioClip : Object
	{
		/// <summary>
		/// A blank placeholder clip with only a name.
		/// </summary>
		public AudioClip(string name) { this.name = name; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// Writes the clip's name to the log, so a run shows which sounds play.
		/// </summary>
		public void Play()
		{
			// No audio is produced, and isPlaying stays true until Stop even for a clip that does
			// not loop, unlike Unity, where it turns false when the clip ends.
			isPlaying = true;
			Debug.Log("Sound: " + (clip == null ? "(none)" : clip.name) + (loop ? " (loop)" : ""));
		}

		public void Stop()
		{
			if (isPlaying) Debug.Log("Sound stopped: " + (clip == null ? "(none)" : clip.name));
			isPlaying = false;
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		/// <summary>
		/// Any parameter name is stored and read back, unlike Unity, where a name the controller
		/// lacks only logs a warning and is not kept.
		/// </summary>
		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { return bools.ContainsKey(name) && bools[name]; }
	}

	public class Camera : Behaviour
	{
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 centerOfMass;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}
	}

	/// <summary>
	/// An axis-aligned box: centre and size, scaled, at the object's position.
	/// </summary>
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class Collision
	{
		public Collision(Collider other) { collider = other; }
		public Collider collider { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}

	/// <summary>
	/// Keeps what it is asked to draw.
	/// </summary>
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static readonly List<(Color color, Vector3 center, Vector3 size)> wireCubes = new List<(Color, Vector3, Vector3)>();
		public static void DrawWireCube(Vector3 center, Vector3 size) { wireCubes.Add((color, center, size)); }
	}

	public class Cubemap : Object
	{
	}

	public class ReflectionProbe : Behaviour
	{
		public Rendering.ReflectionProbeMode mode;
		public Cubemap customBakedTexture;
		public bool boxProjection;
		public Rendering.ReflectionProbeRefreshMode refreshMode;
		public Rendering.ReflectionProbeTimeSlicingMode timeSlicingMode;
		public int importance = 1;
		public float intensity = 1f;
		public int resolution = 128;
		public bool hdr = true;
		public float shadowDistance = 100f;
		public Rendering.ReflectionProbeClearFlags clearFlags = Rendering.ReflectionProbeClearFlags.Skybox;
		public Color backgroundColor;
		public int cullingMask = -1;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Vector3 size = new Vector3(10, 10, 10);
		public Vector3 center;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.Rendering
{
	public enum ReflectionProbeMode { Baked, Realtime, Custom }
	public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }
	public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces, NoTimeSlicing }
	public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		public static int sceneCountInBuildSettings { get { return Host.Scenes.Count; } }
		public static Scene GetActiveScene() { return new Scene { buildIndex = Host.activeScene }; }

		/// <summary>
		/// Takes effect at the end of the frame.
		/// </summary>
		public static void LoadScene(int sceneBuildIndex) { Host.pendingScene = sceneBuildIndex; }
	}
}
