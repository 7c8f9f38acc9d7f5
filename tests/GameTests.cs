/*
 * Each test empties the shared static engine, points saves at a fresh temporary folder and builds
 * the scene as the example does. It then plays frames with Program.Play and reads the state back
 * through absolute scene paths. Parallel runs are turned off because Engine, Time and Input are
 * static and shared between tests. Obstacles come from instantiating prefabs; a concrete copy
 * fills the unit cell above the point where it is placed.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

// Each test loads the scene as the example does and plays it as a player would.
public class GameTests {

	GameManager game;
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own save folder and starts
	/// from a missing save file.
	/// </summary>
	string dir = Directory.CreateTempSubdirectory ().FullName;
	/// <summary>
	/// The end panel's message must be one of these.
	/// </summary>
	static string[] sentences = { "You crashed!", "Sometimes this happens...", "You should try it again!", "Well, that hurt!", "The slide is full of traps.", "Next time, be more careful!", "Ouch!" };

	void Load (string save = null) {
		// Without this, objects left from earlier tests would stay among the roots, and path
		// lookups could find them first.
		Engine.Clear ();
		Application.persistentDataPath = dir;
		if (save != null) {
			// When save is null, no file is written, so the game starts without a saved record.
			File.WriteAllText (dir + "/save.dat", save);
		}
		game = Program.LoadScene ();
		Program.Play (1);
	}

	// Loads, presses Play and lands on the first roof.
	void Run () {
		Load ();
		game.StartGame ();
		Program.Play (30);
	}

	/// <summary>
	/// The path is absolute, so the game's own transform is only the place the search starts from.
	/// </summary>
	T Get<T> (string path) { return game.transform.Find (path).GetComponent<T> (); }
	Rigidbody Body { get { return Get<Rigidbody> ("/Ego"); } }
	string Display { get { return Get<CanvasScript> ("/Canvas").display; } }
	bool Shown (string path) { return game.transform.Find (path).gameObject.activeSelf; }
	/// <summary>
	/// This parses the file that the game wrote, not the text on screen.
	/// </summary>
	int Record () { return JsonUtility.FromJson<PlayerData> (File.ReadAllText (dir + "/save.dat")).record_points; }

	void Key (string key, int frames = 1) {
		Input.Press (key);
		Program.Play (frames);
		Input.Release (key);
		// The extra frame delivers the key-up.
		Program.Play (1);
	}

	void Place (GameObject prefab, float x, float y, float z) {
		// The copy becomes an active root even though the prefab sits under the inactive holder.
		UnityEngine.Object.Instantiate (prefab, new Vector3 (x, y, z), Quaternion.Euler (0, 0, 0));
	}

	[Theory]
	[InlineData ("{\"record_points\":123}", "123")]
	[InlineData ("not json", "0")]
	[InlineData (null, "0")]
	public void MenuShowsTheSavedRecord (string save, string shown) {
		Load (save);
		Assert.Equal ("menu", Display);
		Assert.Equal (shown, Get<TextMesh> ("/AdditionalUI/Record/Value").text);
		Assert.True (Shown ("/Canvas/Menu") && Shown ("/CameraMenu") && !Shown ("/CameraGame"));
	}

	[Fact]
	public void PlayStartsTheRunOnTheFirstRoof () {
		Load ();
		game.StartGame ();
		// The start position is set at once, before any frame is played.
		Assert.Equal (10f, Body.position.z);
		Program.Play (60);
		Assert.Equal ("game", Display);
		Assert.True (Shown ("/Canvas/Game") && Shown ("/CameraGame") && !Shown ("/CameraMenu") && !Shown ("/Canvas/Menu"));
		// Standing on the first roof puts the feet at y 2, and the run speed is 5 units per
		// second.
		Assert.Equal (2f, Body.position.y, 3);
		Assert.Equal (5f, Body.velocity.z);
		Assert.True (Body.position.z > 14f);
	}

	[Fact]
	public void PointsShowThreePerUnitRun () {
		Run ();
		Program.Play (40);
		// Points count 3 per unit past z 10 and are truncated: at z 20.4 the text should read 31.
		Assert.Equal (((int)((Body.position.z - 10) * 3)).ToString (), Get<Text> ("/Canvas/Game/Points").text);
	}

	[Fact]
	public void LevelIsBuiltAheadAndCleanedBehind () {
		Load ();
		GameObject[] clones = GameObject.FindGameObjectsWithTag ("Clone");
		// Load alone already spawns tagged clones ahead of the start.
		Assert.Contains (clones, c => c.name == "concrete" && c.transform.position.z == 31);
		Assert.Contains (clones, c => c.name == "ground" && c.transform.position.z == 1 && c.transform.position.x == 1);
		Assert.Contains (clones, c => c.name == "groundOuter" && c.transform.position.z == 30);
		game.StartGame ();
		Program.Play (200);
		clones = GameObject.FindGameObjectsWithTag ("Clone");
		Assert.True (Body.position.z > 25f);
		// No clone more than 5 units behind the player should remain.
		Assert.All (clones, c => Assert.True (c.transform.position.z + 5 >= Body.position.z));
		Assert.Contains (clones, c => c.transform.position.z >= 34 && c.transform.position.x < 3 && c.transform.position.x >= 0);
	}

	[Fact]
	public void LanesChangeByKeyAndSwipeWithinTheThree () {
		Run ();
		Ego ego = Get<Ego> ("/Ego");
		Key ("d");
		Program.Play (15);
		Assert.Equal (2, ego.path);
		// A lane's x is its index plus 0.5, so lane 2 sits at 2.5 and lane 0 at 0.5.
		Assert.Equal (2.5f, Body.position.x);
		Key ("d");
		Program.Play (15);
		// A second step right is refused at the outer lane, so the aim stays 2.
		Assert.Equal (2, ego.pathAim);
		Program.Swipe (-100, 0);
		Program.Play (15);
		Key ("a");
		Program.Play (15);
		Assert.Equal (0.5f, Body.position.x);
		Key ("a");
		Program.Play (15);
		Assert.Equal (0, ego.pathAim);
		Program.Swipe (100, 0);
		Program.Play (15);
		Assert.Equal (1, ego.path);
	}

	[Fact]
	public void LaneChangeIntoAWallGoesBack () {
		Run ();
		for (int z = 0; z < 10; z++) {
			// A column of cells at x 2 to 3 and y 2 to 3 blocks lane 2 for the next ten units.
			Place (game.concrete, 2, 2, (int)Body.position.z + z);
		}
		Key ("d");
		Program.Play (30);
		Assert.Equal ("game", Display);
		Assert.Equal (1, Get<Ego> ("/Ego").pathAim);
		Assert.Equal (1.5f, Body.position.x);
	}

	[Fact]
	public void JumpLiftsAndFastFallEndsInARoll () {
		Run ();
		Key ("w");
		Program.Play (10);
		Assert.True (Body.position.y > 2.5f);
		Program.Swipe (0, -100);
		Program.Play (30);
		Assert.Equal (2f, Body.position.y, 3);
		Assert.True (Get<Animator> ("/Ego").GetBool ("roll"));
		// A roll halves the capsule, giving height 1 with its centre at 0.5.
		Assert.Equal (1f, Get<CapsuleCollider> ("/Ego").height);
		Assert.Equal (0.5f, Get<CapsuleCollider> ("/Ego").center.y);
		Key ("w");
		// Pressing w ends the roll and restores the full height within the frames that Key plays.
		Assert.Equal (2f, Get<CapsuleCollider> ("/Ego").height);
	}

	[Fact]
	public void LedgeReachedInTheAirIsClimbed () {
		Run ();
		int wall = (int)Body.position.z + 1;
		Place (game.concrete, 1, 2, wall);
		Place (game.concrete, 1, 3, wall);
		// The wall's top is at y 4. The body starts just in front of it with its feet 0.3 below
		// that top, so it can reach the ledge.
		Body.position = new Vector3 (1.5f, 3.7f, wall - 0.3f);
		Program.Play (60);
		Assert.Equal ("game", Display);
		Assert.True (Body.position.y >= 3.99f);
		Assert.True (Body.position.z > wall + 1);
	}

	[Fact]
	public void WallTooHighEndsTheRun () {
		Run ();
		// One cell at roof height, two units ahead, is a wall the player cannot get over.
		Place (game.concrete, 1, 2, (int)Body.position.z + 2);
		Program.Play (30);
		Assert.Equal ("end", Display);
		Assert.True (Body.isKinematic);
	}

	[Fact]
	public void TrapEndsTheRunOnce () {
		Load ("{\"record_points\":5}");
		game.StartGame ();
		Program.Play (30);
		// The chimney goes in the middle lane, 3 units ahead, at roof height.
		Place (game.chimney, 1.5f, 2, Body.position.z + 3);
		Program.Play (40);
		Assert.Equal ("end", Display);
		int points = game.GetPoints ();
		// The saved record of 5 is replaced, since the points earned are expected to be higher.
		Assert.Equal (points, Record ());
		// The end panel appears only after a delay, when the display changes from end to endReal.
		Assert.False (Shown ("/Canvas/End"));
		Program.Play (30);
		Assert.Equal ("endReal", Display);
		Assert.Equal (points.ToString (), Get<Text> ("/Canvas/End/Points/Value").text);
		Assert.Contains (Get<Text> ("/Canvas/End/EndString").text, sentences);
		// A second GameOver must leave the state as it is.
		game.GameOver ();
		Program.Play (40);
		Assert.Equal ("endReal", Display);
	}

	[Fact]
	public void MenuShowsTheNewRecordAndResetsTheScene () {
		Run ();
		Program.Play (90);
		Place (game.concrete, 1, 2, (int)Body.position.z + 2);
		Program.Play (30);
		int record = game.GetPoints ();
		game.ShowMenu ();
		Program.Play (1);
		Assert.Equal ("menu", Display);
		Assert.Equal (record.ToString (), Get<TextMesh> ("/AdditionalUI/Record/Value").text);
		// Returning to the menu puts the player back at z 0.1 and removes the clones that lie
		// farther ahead.
		Assert.Equal (0.1f, Body.position.z);
		Assert.All (GameObject.FindGameObjectsWithTag ("Clone"), c => Assert.True (c.transform.position.z < 32));
		// A lower score leaves the record.
		game.StartGame ();
		Program.Play (30);
		Place (game.concrete, 1, 2, (int)Body.position.z + 2);
		Program.Play (30);
		Assert.Equal ("end", Display);
		game.ShowMenu ();
		Assert.Equal (record, Record ());
		Assert.Equal (record.ToString (), Get<TextMesh> ("/AdditionalUI/Record/Value").text);
	}

	[Fact]
	public void SpeedRisesToItsCapAndTSetsTwenty () {
		Load ();
		Input.Press ("t");
		// Holding t is expected to reach a time scale of 20; after release the menu runs at 1.5.
		Program.Play (200);
		Assert.Equal (20f, Time.timeScale);
		Input.Release ("t");
		Program.Play (3);
		Assert.Equal (1.5f, Time.timeScale);
		game.StartGame ();
		Program.Play (2);
		float early = Time.timeScale;
		Program.Play (60);
		Assert.True (early >= 1f && early < 1.01f && Time.timeScale > early);
	}

	[Fact]
	public void NightFallsPast5000PointsAndDayReturnsPast8000 () {
		Run ();
		Body.isKinematic = true;
		// A kinematic body is not moved by physics. Placing it at z 2010 gives 6000 points, past
		// the night threshold.
		Body.position = new Vector3 (1.5f, 2f, 10 + 6000 / 3f);
		Program.Play (30);
		Light light = Get<Light> ("/Directional Light");
		float dimmed = light.intensity;
		Assert.True (game.day < 1f && dimmed < 1f);
		Program.Play (30);
		Assert.True (light.intensity < dimmed);
		Body.position = new Vector3 (1.5f, 2f, 10 + 9000 / 3f);
		// At 9000 points, with day forced to 0.5, the day value is expected to rise again.
		game.day = 0.5f;
		Program.Play (30);
		Assert.True (game.day > 0.5f && light.intensity > 0.6f);
	}

	[Fact]
	public void CameraFollowsTheLaneAndShakesOnlyInGame () {
		Load ();
		Program.Play (30);
		Get<CameraScript> ("/CameraMenu/C").Shake ();
		Program.Play (3);
		// The menu camera must not shake, so its height stays exactly 7.
		Assert.Equal (7f, game.transform.Find ("/CameraMenu/C").position.y);
		game.StartGame ();
		Program.Play (30);
		Transform cam = game.transform.Find ("/CameraGame/C");
		Assert.Equal (1.5f, cam.position.x, 3);
		Key ("d");
		Program.Play (30);
		// The game camera eases toward lane 2's x of 2.5 and is near 2.2 after 30 frames.
		Assert.Equal (2.2f, cam.position.x, 1);
		Get<CameraScript> ("/CameraGame/C").Shake ();
		Program.Play (3);
		Assert.NotEqual (7f, cam.position.y);
		Assert.Equal (7f, cam.position.y, 1);
	}

	[Fact]
	public void ShadowLiesOnTheGroundByDayAndGoesAtNight () {
		Run ();
		Transform shadow = game.transform.Find ("/Shadow");
		// The shadow lies 0.1 above the roof, at 2.1. At night it is moved 20 units higher.
		Assert.Equal (2.1f, shadow.position.y, 3);
		Assert.Equal (Body.position.z, shadow.position.z);
		game.day = 0.5f;
		Program.Play (1);
		Assert.Equal (22.1f, shadow.position.y, 3);
	}

	[Fact]
	public void TorchFlickersBetween2_5And3 () {
		Load ();
		Place (game.torch, 5, 0, 5);
		// The prefab under the inactive holder is not found by tag, so First returns the placed
		// copy.
		Light light = GameObject.FindGameObjectsWithTag ("Untagged").First (o => o.name == "torch").GetComponent<Light> ();
		float[] seen = new float[30];
		for (int i = 0; i < seen.Length; i++) {
			Program.Play (1);
			seen [i] = light.intensity;
		}
		Assert.All (seen, f => Assert.InRange (f, 2.5f, 3.0f));
		Assert.True (seen.Max () - seen.Min () > 0.2f);
	}

	[Fact]
	public void OrbitTurnsAboutTheOrigin () {
		Load ();
		GameObject moon = new GameObject ("Moon");
		moon.transform.position = new Vector3 (2, 0, 0);
		moon.AddComponent<Orbit> ().degreesPerSecond = 90;
		Program.Play (1);
		float start = Time.time;
		Vector3 from = moon.transform.position;
		Program.Play (60);
		// The angle is measured in the x and -z plane, and the expected turn is 90 degrees per
		// second of game time, in radians.
		double turned = Math.Atan2 (-moon.transform.position.z, moon.transform.position.x) - Math.Atan2 (-from.z, from.x);
		Assert.Equal (90 * (Time.time - start) * Math.PI / 180, turned, 3);
	}

	[Fact]
	public void ColorChangerRecoloursOnEntry () {
		Load ();
		Place (game.colorChanger, 10, 0, 0);
		GameObject body = new GameObject ("Ball");
		// The ball's box spans y 1 to 2 and the trigger's spans y 0 to 1, so gravity drops the
		// ball into it.
		body.transform.position = new Vector3 (10, 1.5f, 0);
		body.AddComponent<Rigidbody> ();
		body.AddComponent<BoxCollider> ();
		ColorChanger changer = game.colorChanger.GetComponent<ColorChanger> ();
		Assert.Null (changer.mat.GetTexture ("_MainTex"));
		Program.Play (10);
		Assert.Contains (changer.mat.GetTexture ("_MainTex"), new Texture[] { changer.white, changer.red, changer.black });
	}

	[Fact]
	public void TestBodyKeepsItsVelocity () {
		Load ();
		GameObject box = new GameObject ("Box");
		box.AddComponent<Rigidbody> ();
		box.AddComponent<Test> ();
		Program.Play (60);
		// The Test behaviour must hold this velocity against gravity.
		Assert.Equal (new Vector3 (0, 0, 2), box.GetComponent<Rigidbody> ().velocity);
	}
}
