// Stand-in for UnityEngine's player loop, time, input and the small services that the scripts
// call (the engine is not rebuilt here). Engine, Input.Press, Input.Release and Input.SetTouches
// are the host's calls; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {

	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject> ();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour> ();
		internal static List<Collider> colliders = new List<Collider> ();
		internal static List<Rigidbody> bodies = new List<Rigidbody> ();
		static List<GameObject> doomed = new List<GameObject> ();
		static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo> ();
		static double time, fixedTime;

		const float fixedDeltaTime = 0.02f;

		// Plays one frame of the given length: Start, FixedUpdate with the physics step for each
		// 0.02 s of scaled time, Update, OnGUI, then the destroyed objects go and the input clears.
		public static void Frame (float seconds) {
			for (int i = 0; i < behaviours.Count; i++) {
				MonoBehaviour b = behaviours [i];
				if (!b.started && b.gameObject.activeInHierarchy) {
					b.started = true;
					Send (b, "Start");
				}
			}
			float scaled = seconds * Time.timeScale;
			time += scaled;
			Time.unscaledTime += seconds;
			while (fixedTime + fixedDeltaTime <= time + 1e-6) {
				fixedTime += fixedDeltaTime;
				Time.time = (float)fixedTime;
				Time.deltaTime = fixedDeltaTime;
				SendAll ("FixedUpdate");
				Physics.Step ();
			}
			Time.time = (float)time;
			Time.deltaTime = scaled;
			SendAll ("Update");
			SendAll ("OnGUI");
			foreach (GameObject go in doomed) {
				if (go.transform.parent != null && !go.transform.parent.gameObject.destroyed) {
					go.transform.parent.children.Remove (go.transform);
				}
			}
			doomed.Clear ();
			objects.RemoveAll (o => o.destroyed);
			behaviours.RemoveAll (c => c.gameObject.destroyed);
			colliders.RemoveAll (c => c.gameObject.destroyed);
			bodies.RemoveAll (c => c.gameObject.destroyed);
			Input.Clear ();
		}

		// Empties the scene and sets time and input back.
		public static void Clear () {
			objects.Clear ();
			behaviours.Clear ();
			colliders.Clear ();
			bodies.Clear ();
			doomed.Clear ();
			time = fixedTime = 0;
			Time.time = Time.deltaTime = Time.unscaledTime = 0f;
			Time.timeScale = 1f;
			Input.Clear ();
		}

		internal static void Register (Component c) {
			if (c is MonoBehaviour b) {
				b.started = false;
				behaviours.Add (b);
			}
			if (c is Collider col) {
				colliders.Add (col);
			}
			if (c is Rigidbody rb) {
				rb.triggers = new List<Collider> ();
				bodies.Add (rb);
			}
		}

		internal static void Destroy (GameObject go) {
			if (!go.destroyed) {
				doomed.Add (go);
			}
			go.destroyed = true;
			foreach (Transform child in go.transform.children) {
				Destroy (child.gameObject);
			}
		}

		static void SendAll (string message) {
			for (int i = 0; i < behaviours.Count; i++) {
				MonoBehaviour b = behaviours [i];
				if (b.started && b.gameObject.activeInHierarchy) {
					Send (b, message);
				}
			}
		}

		// Calls the message where the behaviour's class has it, private or not, with the argument
		// where the method takes one.
		internal static void Send (MonoBehaviour b, string message, object arg = null) {
			MethodInfo m;
			if (!messages.TryGetValue ((b.GetType (), message), out m)) {
				m = b.GetType ().GetMethod (message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				messages [(b.GetType (), message)] = m;
			}
			if (m != null) {
				m.Invoke (b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters ().Length == 0 ? null : new[] { arg }, null);
			}
		}
	}

	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float timeScale = 1f;
	}

	public enum TouchPhase { Began, Moved, Ended, Canceled }

	public struct Touch {
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input {
		static HashSet<string> down = new HashSet<string> ();
		static HashSet<string> up = new HashSet<string> ();

		public static Touch[] touches { get; private set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		public static bool GetKeyDown (string key) { return down.Contains (key); }
		public static bool GetKeyUp (string key) { return up.Contains (key); }

		// For the host: a key goes down or up, or the touches of the next frame are set.
		public static void Press (string key) { down.Add (key); }
		public static void Release (string key) { up.Add (key); }
		public static void SetTouches (params Touch[] next) { touches = next; }

		internal static void Clear () {
			down.Clear ();
			up.Clear ();
			touches = new Touch[0];
		}
	}

	public static class Application {
		// The host sets it.
		public static string persistentDataPath = ".";
	}

	public static class Debug {
		public static void Log (object message) { Console.Error.WriteLine (message); }
	}

	// Writes and reads an object's public fields as JSON.
	public static class JsonUtility {
		static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static string ToJson (object obj) { return JsonSerializer.Serialize (obj, obj.GetType (), options); }

		public static T FromJson<T> (string json) {
			try {
				return JsonSerializer.Deserialize<T> (json, options);
			} catch (JsonException e) {
				throw new ArgumentException ("JSON parse error: " + e.Message, e);
			}
		}
	}

	public static class Screen {
		public static int width { get { return 800; } }
		public static int height { get { return 480; } }
	}

	public enum TextAnchor { UpperLeft }

	public struct Rect {
		public Rect (float x, float y, float width, float height) { }
	}

	public class GUIStyleState {
		public Color textColor;
	}

	public class GUIStyle {
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState ();
	}

	// Nothing is drawn.
	public static class GUI {
		public static void Label (Rect position, string text, GUIStyle style) { }
	}

	public static class RenderSettings {
		public static Color ambientLight;
		public static float ambientIntensity;
	}

	public class WaitForSeconds {
		public WaitForSeconds (float seconds) { }
	}
}
