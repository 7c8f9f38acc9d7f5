/*
 * Builds a scene of named objects and components, then drives it frame by frame from typed console
 * lines. Main takes the save folder from the first argument, loads the scene and plays one frame
 * so that every active behaviour runs Start. After each accepted command it prints a status line.
 * Show reads that line back from components found by absolute paths, so those paths must stay in
 * step with the names that LoadScene gives. A command either advances frames, calls a GameManager
 * method, presses and releases a key around some frames, or plays a three-frame swipe.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

// The host's part: builds the scene that the scripts look up, wires what the inspector would,
// and plays it from typed commands.
public static class Program {

	/// <summary>
	/// One frame is a sixtieth of a second of unscaled time; Engine.Frame multiplies it by
	/// Time.timeScale.
	/// </summary>
	const float frame = 1f / 60f;
	/// <summary>
	/// The order matters: the index found here picks the swipe delta in Main, so left, right, up
	/// and down are 0, 1, 2 and 3.
	/// </summary>
	static string[] ways = { "left", "right", "up", "down" };
	/// <summary>
	/// Only these names are accepted as key commands; any other first word falls through to the
	/// later branches or the help text.
	/// </summary>
	static string[] keys = { "a", "d", "w", "s", "x", "z", "t", "f", "i", "k", "m", "space" };

	/// <summary>
	/// A new object starts at the origin, and SetParent keeps the world position. Every parent in
	/// LoadScene also sits at the origin, so each child ends with a zero offset.
	/// </summary>
	static GameObject Make (string name, GameObject parent = null) {
		GameObject go = new GameObject (name);
		if (parent != null) {
			go.transform.SetParent (parent.transform);
		}
		return go;
	}

	static GameObject Trap (GameObject holder, string name) {
		GameObject go = Make (name, holder);
		BoxCollider box = go.AddComponent<BoxCollider> ();
		box.isTrigger = true;
		// With the default unit size, raising the centre by 0.5 makes the trigger span y 0 to 1
		// above the object's position. A trap placed at y 2 therefore covers y 2 to 3 and x ±0.5
		// around its position.
		box.center = new Vector3 (0, 0.5f, 0);
		go.AddComponent<Trap> ();
		return go;
	}

	// Makes the scene's objects, GameManager first so that it starts before CanvasScript.
	public static GameManager LoadScene () {
		GameManager game = Make ("GameManager").AddComponent<GameManager> ();
		GameObject canvas = Make ("Canvas");
		CanvasScript can = canvas.AddComponent<CanvasScript> ();
		// Show and the tests find this Text by the path /Canvas/Game/Points, which these nested
		// names build.
		Make ("Points", Make ("Game", canvas)).AddComponent<Text> ();
		GameObject end = Make ("End", canvas);
		Make ("Value", Make ("Points", end)).AddComponent<Text> ();
		Make ("EndString", end).AddComponent<Text> ();
		Make ("Menu", canvas);

		GameObject ego = Make ("Ego");
		ego.AddComponent<Rigidbody> ();
		ego.AddComponent<Animator> ();
		CapsuleCollider capsule = ego.AddComponent<CapsuleCollider> ();
		capsule.radius = 0.25f;
		capsule.height = 2f;
		// Radius 0.25 and height 2 with the centre at y 1 give a box 0.5 wide that runs from the
		// body's feet up to 2 above them.
		capsule.center = new Vector3 (0, 1, 0);
		ego.AddComponent<Ego> ();

		foreach (string cam in new[] { "CameraGame", "CameraMenu" }) {
			// Each camera root holds a child named C that carries the Camera and the CameraScript,
			// so lookups go to /CameraGame/C and /CameraMenu/C.
			GameObject c = Make ("C", Make (cam));
			c.AddComponent<Camera> ();
			c.AddComponent<CameraScript> ();
		}
		Make ("Value", Make ("Record", Make ("AdditionalUI"))).AddComponent<TextMesh> ();
		game.dLight = Make ("Directional Light").AddComponent<Light> ();
		// The same analytics component is handed to both the GameManager and the CanvasScript.
		game.googleAnalytics = can.googleAnalytics = Make ("GAv3").AddComponent<GoogleAnalyticsV3> ();
		Make ("Shadow").AddComponent<Shadow> ();

		// The prefabs are blank placeholders for the missing art, kept under an inactive holder.
		GameObject prefabs = Make ("Prefabs");
		// While the holder is inactive, its children are not active in the hierarchy, so they get
		// no Start, Update, physics or trigger calls. Instantiate copies them as new roots that
		// keep their own active state, so the copies do run.
		prefabs.SetActive (false);
		game.concrete = Make ("concrete", prefabs);
		BoxCollider cell = game.concrete.AddComponent<BoxCollider> ();
		// A centre of 0.5 puts the unit box in the cell above the position: concrete placed at (1,
		// 2, 31) fills x 1 to 2, y 2 to 3 and z 31 to 32.
		cell.center = new Vector3 (0.5f, 0.5f, 0.5f);
		foreach (string edge in new[] { "CubeF", "CubeB", "CubeL", "CubeR", "CubeFL", "CubeFR", "CubeBL", "CubeBR" }) {
			Make (edge, game.concrete);
		}
		game.grounds = new[] { Make ("ground", prefabs), Make ("grass", prefabs), Make ("groundOuter", prefabs) };
		// Here the box sits below the position, so the ground's top face lies at the height it is
		// placed at.
		game.grounds [0].AddComponent<BoxCollider> ().center = new Vector3 (0.5f, -0.5f, 0.5f);
		game.chimney = Trap (prefabs, "chimney");
		game.whirlpool = Trap (prefabs, "whirlpool");
		game.fountain = Trap (prefabs, "fountain");
		game.streetbanch = Trap (prefabs, "streetbanch");
		game.planks = Trap (prefabs, "planks");
		game.torch = Make ("torch", prefabs);
		game.torch.AddComponent<Light> ();
		game.torch.AddComponent<Torch> ();
		game.colorChanger = Make ("colorChanger", prefabs);
		BoxCollider gate = game.colorChanger.AddComponent<BoxCollider> ();
		gate.isTrigger = true;
		gate.center = new Vector3 (0, 0.5f, 0);
		ColorChanger changer = game.colorChanger.AddComponent<ColorChanger> ();
		// The material and the three named textures give ColorChanger a material to set and
		// textures to choose from.
		changer.mat = new Material ();
		changer.white = new Texture2D (1, 1) { name = "white" };
		changer.red = new Texture2D (1, 1) { name = "red" };
		changer.black = new Texture2D (1, 1) { name = "black" };
		game.stairs = Make ("stairs", prefabs);
		game.door = Make ("door", prefabs);
		game.window = Make ("window", prefabs);
		game.windowNight = Make ("windowNight", prefabs);
		game.parasol = Make ("parasol", prefabs);
		game.handrail = Make ("handrail", prefabs);
		game.towel = Make ("towel", prefabs);
		game.tree = Make ("tree", prefabs);
		game.flowerPot = Make ("flowerPot", prefabs);
		return game;
	}

	public static void Play (int frames) {
		for (int i = 0; i < frames; i++) {
			Engine.Frame (frame);
		}
	}

	// A touch that begins, moves 100 px that way in the next frame, and ends.
	public static void Swipe (float dx, float dy) {
		// This point is the middle of the 800 by 480 screen.
		Vector2 from = new Vector2 (400, 240);
		Vector2 to = new Vector2 (from.x + dx, from.y + dy);
		// Engine.Frame clears the touches at the end of each frame, so each set of touches is seen
		// for exactly one frame.
		Input.SetTouches (new Touch { phase = TouchPhase.Began, position = from });
		Play (1);
		Input.SetTouches (new Touch { phase = TouchPhase.Moved, position = to });
		Play (1);
		Input.SetTouches (new Touch { phase = TouchPhase.Ended, position = to });
		Play (1);
	}

	static string Show (GameManager game) {
		Transform t = game.transform;
		// A path that starts with '/' searches the scene's roots, so the transform it is called on
		// only serves as an entry point.
		Ego ego = t.Find ("/Ego").GetComponent<Ego> ();
		string line = string.Format ("display {0} | points {1} | record {2} | lane {3} at {4} | day {5:0.00}",
			t.Find ("/Canvas").GetComponent<CanvasScript> ().display, t.Find ("/Canvas/Game/Points").GetComponent<Text> ().text,
			t.Find ("/AdditionalUI/Record/Value").GetComponent<TextMesh> ().text, ego.path, ego.transform.position, game.day);
		// The end result is added only while the End panel is active.
		if (t.Find ("/Canvas/End").gameObject.activeSelf) {
			line += string.Format (" | end: {0} {1} points", t.Find ("/Canvas/End/EndString").GetComponent<Text> ().text,
				t.Find ("/Canvas/End/Points/Value").GetComponent<Text> ().text);
		}
		return line;
	}

	static void Main (string[] args) {
		Application.persistentDataPath = args.Length > 0 ? args [0] : Directory.GetCurrentDirectory ();
		GameManager game = LoadScene ();
		// This frame runs Start before the first status line is read.
		Play (1);
		Console.WriteLine (Show (game));
		string command;
		while ((command = Console.ReadLine ()) != null) {
			// A blank line leaves no words, so it falls through to the help text.
			string[] words = command.Trim ().Split (' ', StringSplitOptions.RemoveEmptyEntries);
			int n = 1;
			if (words.Length == 1 && int.TryParse (words [0], out n)) {
				Play (n);
			} else if (words.Length == 1 && words [0] == "start") {
				game.StartGame ();
			} else if (words.Length == 1 && words [0] == "menu") {
				game.ShowMenu ();
			} else if (words.Length > 0 && Array.IndexOf (keys, words [0]) >= 0 && (words.Length == 1 || (words.Length == 2 && int.TryParse (words [1], out n)))) {
				// Engine.Frame clears the pressed and released keys at the end of each frame, so
				// GetKeyDown sees the press only in the first frame played after it. GetKeyUp sees
				// the release in the single frame that follows.
				Input.Press (words [0]);
				Play (n);
				Input.Release (words [0]);
				Play (1);
			} else if (words.Length == 2 && words [0] == "swipe" && Array.IndexOf (ways, words [1]) >= 0) {
				int way = Array.IndexOf (ways, words [1]);
				// The deltas are in screen units with y upward: left gives (-100, 0), right (100,
				// 0), up (0, 100) and down (0, -100).
				Swipe (way == 0 ? -100 : way == 1 ? 100 : 0, way == 2 ? 100 : way == 3 ? -100 : 0);
			} else {
				// The continue skips the status line for input that was not understood.
				Console.WriteLine ("commands: start, menu, N (play N frames), KEY [N] (hold a, d, w, s, x, t... N frames), swipe left|right|up|down");
				continue;
			}
			Console.WriteLine (Show (game));
		}
	}
}
