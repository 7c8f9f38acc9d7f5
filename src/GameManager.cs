/*
 * Runs an endless runner level: it tracks how far the Ego object has moved along z, keeps ground
 * strips and three-column buildings generated ahead of it, and destroys everything tagged Clone
 * once it falls behind. Update drives the generation. GenerateFloor lays a gap, then
 * GenerateBuilding fills the shared parcels grid with cell heights and places props. After that,
 * MakeConcretes turns one grid row per frame into blocks, grass, rails, doors and windows, and
 * BuildingFinish tidies the edge pieces once the last row is built. FixedUpdate raises
 * Time.timeScale with the time since the last speed reset and fades the light by score, while Save
 * and Load keep the record score as JSON.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
 
 
public class GameManager : MonoBehaviour 
{
	// Objects in the scene
	private GameObject ego;
	/// <summary>
	/// Canvas controller found at start; its display string ("menu", "game", "end") gates GameOver
	/// and light regulation.
	/// </summary>
	private CanvasScript can;
	// Stuff to build with
	public GameObject concrete;
	/// <summary>
	/// Indices 0, 1 and 2 are all read: 0 for plain ground, 1 for grass and side strips, 2 for the
	/// outer strips every third row, so at least three entries are needed.
	/// </summary>
	public GameObject[] grounds;
	public GameObject chimney;
	public GameObject stairs;
	public GameObject door;
	public GameObject window;
	public GameObject windowNight;
	public GameObject whirlpool;
	public GameObject parasol;
	public GameObject handrail;
	public GameObject planks;
	public GameObject streetbanch;
	public GameObject towel;
	public GameObject torch;
	public GameObject tree;
	public GameObject flowerPot;
	public GameObject fountain;
	public GameObject colorChanger;

	public Light dLight;
	public GoogleAnalyticsV3 googleAnalytics;
	public int gameMode;
	
	// Test values
	private bool testMode = false;
	private float deltaTime = 0.0f;
	/// <summary>
	/// Milliseconds of frame time summed since the overlay was last refreshed; msec and fps hold
	/// the values shown until the next refresh.
	/// </summary>
	private float updated = 0f;
	private float msec = 0f;
	private float fps = 0f;
				
	// Private state stuff
	private float lastSetBackToMinimumSpeed;
	/// <summary>
	/// World z just past the last generated building; Update starts a new one when this comes
	/// within 23 units ahead of the Ego.
	/// </summary>
	private int builtUpTo;
	/// <summary>
	/// Buildings generated since the last reset; every twentieth (value 19, 39, ...) becomes a
	/// water park.
	/// </summary>
	private int buildingNumber;
	/// <summary>
	/// Next parcels row MakeConcretes will build; set to 0 when a building starts, and reaching the
	/// row count ends construction.
	/// </summary>
	private int zForPerformanceIndicatedBuiltUp = 100;
	// Start generation at this z,  +1
	private int startNext;
	// Distance between buildings
	private int distanceBetweenBuildings = 2;
	/// <summary>
	/// While true no new building is started, because parcels holds only the grid of the one in
	/// progress.
	/// </summary>
	private bool buildingInConstruction = false;
	private GameObject g;
	/// <summary>
	/// Next z at which GenerateSides lays a row of side strips.
	/// </summary>
	private int zSides;
	/// <summary>
	/// Grid indexed [x 0..2, z 0..m-1] for the building under construction; each GenerateBuilding
	/// call replaces it.
	/// </summary>
	private Parcel[,] parcels;

	// Day and night manager
	public float day = 1f;
	/// <summary>
	/// Target brightness, 1 for day and 0 for night; day moves toward it slowly in RegulateLight.
	/// </summary>
	public float dayAim = 1f;
	
	// Save/high_score stuff
	public PlayerData datapool;

	/// <summary>
	/// Draws the frame time overlay only in testMode, as a strip across the top 2% of the screen.
	/// </summary>
	void OnGUI() {	
		if (testMode) {
			int w = Screen.width;
			int h = Screen.height;
			GUIStyle style = new GUIStyle ();
			Rect rect = new Rect (0, 0, w, h * 2 / 100);
			style.alignment = TextAnchor.UpperLeft;
			style.fontSize = h * 2 / 100;
			style.normal.textColor = new Color (1.0f, 0.3f, 0, 1.0f);
			// The readout changes only once the summed frame time passes 1000 ms; with 20 ms
			// frames that is on the 51st call, showing "20.0 ms (50 fps)".
			updated += deltaTime * 1000;
			if (updated > 1000) {
				updated = 0f;
				msec = deltaTime * 1000.0f;
				fps = 1.0f / deltaTime;
			}
			string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
			GUI.Label(rect, text, style);
		}
	}
	
	void Start ()
	{
		googleAnalytics.StartSession ();
		
		// Load runs first so datapool exists before any Save call.
		Load ();
		
		// The leading slash makes Find look for root objects named Ego and Canvas, so both must
		// sit at the top of the hierarchy.
		ego = transform.Find("/Ego").gameObject;
		can = transform.Find("/Canvas").GetComponent<CanvasScript>();
		dayAim = 1f;
		day = 1f;
		GenerateSides ();
	}

	public void StartGame()
	{
		// ResetScene clears all clones and zeroes the counters before the run starts, so Update
		// rebuilds from z 0 with the fixed first layout.
		ResetScene ();
		SetBackToMinimumSpeed ();
		ego.GetComponent<Ego> ().StartRun ();
		can.setDisplay ("game");
		dayAim = 1f;
		day = 1f;
	}

	public void GameOver()
	{
		// Acts only while the game display is up, so repeated calls save and switch screens once.
		if (can.display == "game") {
			Save ();
			can.setDisplay ("end");
			ego.GetComponent<Ego> ().SetEgoToGameOver ();
		}
	}

	public void ShowMenu()
	{
		can.setDisplay ("menu");
		ResetScene ();
		dayAim = 1f;
		day = 1f;
	}

	private void StartNewRound()
	{
		SetBackToMinimumSpeed ();
	}
	
	/// <summary>
	/// Stores the current time; FixedUpdate measures the speed-up from this moment.
	/// </summary>
	public void SetBackToMinimumSpeed()
	{
		lastSetBackToMinimumSpeed = Time.time;
	}
	
	void FixedUpdate()
	{
		// Speed grows by 0.5 over 120 seconds: 30 s after a reset gives 1.25, and from 60 s on the
		// value is capped at 1.5.
		float progression = (Time.time - lastSetBackToMinimumSpeed) / 120.0f + 1;
		if (progression > 1.5f) 
		{
			progression = 1.5f;
		}
		// A timeScale of 10 or more is left as it is.
		if (Time.timeScale < 10f) 
		{
			Time.timeScale = progression;
		}
		// Light changes only during a run, so the menu and end screens keep the last brightness.
		if (can.display == "game") 
		{
			RegulateLight();
		}
	}
		
	
	/// <summary>
	/// deltaTime keeps this frame's Time.deltaTime, which OnGUI reads for the debug overlay.
	/// </summary>
	void Update ()
	{
		deltaTime = Time.deltaTime;
		
		// Set for the building at z 0, which is then built in a single frame below.
		bool first = false;
		// Generate new building stuff
		if (builtUpTo < ego.GetComponent<Ego>().rb.position.z + 23 && !buildingInConstruction)
		{
			buildingInConstruction = true;
			// Fills the gap of distanceBetweenBuildings rows in front of the new building with
			// plain ground.
			GenerateFloor(builtUpTo, distanceBetweenBuildings);
			// builtUpTo is 0 only after a reset, so only the first building gets the fixed start
			// layout.
			if(builtUpTo == 0)
			{
				first = true;
			}
			// Example: builtUpTo 0 gives startNext 2, and a 30 row building then moves builtUpTo
			// to 32.
			startNext = builtUpTo + distanceBetweenBuildings;
			builtUpTo = GenerateBuilding(startNext, first);
			Debug.Log("New B: " + startNext);
			zForPerformanceIndicatedBuiltUp = 0;
		}
		
		// Building up the building. move slowly.
		bool slowMotion = true;
		// For the first building slowMotion stays true, so all its rows are built in this frame;
		// later buildings get one row per frame.
		while (buildingInConstruction && slowMotion) 
		{
			if(!first)
			{
				slowMotion = false;
			}
			MakeConcretes(startNext, zForPerformanceIndicatedBuiltUp);
			zForPerformanceIndicatedBuiltUp ++;
			// After the last row BuildingFinish runs, and clearing the flag lets Update start the
			// next building.
			if (zForPerformanceIndicatedBuiltUp == parcels.GetLength(1))
			{
				BuildingFinish();
				buildingInConstruction = false;
			}
		}
		
		// Keeps side strips at least 30 units ahead of the Ego and at least 10 rows in total.
		while(zSides < ego.GetComponent<Ego>().rb.position.z + 30 || zSides < 10)
		{
			GenerateSides();
			zSides ++;
		}
		
		// CLEAN UP <woosch>
		CleanUp(false);
	}

	public void RegulateLight()
	{
		// Score bands: below 5000 is day, 5000 to 7999 is night, 8000 and up is day again.
		int[] m = {5000, 8000};	// Night levels
		
		if (GetPoints () < m [0]) 
		{
			dayAim = 1f;
		} 
		else if (GetPoints () < m [1]) 
		{
			dayAim = 0f;
		} 
		else 
		{
			dayAim = 1f;
		}

		// Step per FixedUpdate call. The 0.05 dead band stops the fade near the target, so going
		// from 1 down to 0.05 takes 1900 steps.
		float rate = 0.0005f;
		if (dayAim > day + 0.05f) 
		{
			day += rate;
		}

		if (dayAim < day - 0.05f) 
		{
			day -= rate;
		}

		// At day 1 the light is at full intensity and white; at day 0 it drops to 0.2 and turns
		// blue.
		dLight.intensity = day*0.8f + 0.2f;
		dLight.color = new Color (day*0.8f + 0.2f, day*0.8f + 0.2f, 1);
		// Ambient goes from grey (0.5, 0.5, 0.5) at day to dark blue (0.2, 0.2, 0.5) at night,
		// while its intensity rises from 1 to 1.5.
		RenderSettings.ambientLight = new Color (0.5f - (1f-day)*0.3f, 0.5f - (1f-day)*0.3f, 0.5f);
		RenderSettings.ambientIntensity = 1f + (1 - day)*0.5f;
	}
	

	//
	// BUILD THE BUILDINGS <baah>
	// 
	
	/**
	 * Ego reset
	 * Remove old stuff
	 * Initialize max z (building building building :) )
	 */
	public void ResetScene()
	{
		ego.GetComponent<Ego>().ResetEgo();

		// Passing true removes every Clone, whatever its distance from the Ego.
		CleanUp (true);

		builtUpTo = 0;
		buildingNumber = 0;
		zSides = 0;
	}

	/// <summary>
	/// Scans all Clone objects on each call; with everything false it destroys those more than 5
	/// units behind the Ego, so at Ego z 40 a clone at z 34 goes but one at z 35 stays.
	/// </summary>
	public void CleanUp(bool everything)
	{
		GameObject[] clone = GameObject.FindGameObjectsWithTag("Clone");
		foreach (GameObject spot in clone)
		{
			if(spot.transform.position.z+5 < ego.GetComponent<Rigidbody>().position.z || everything)
			{
				Destroy(spot);
			}
		}
	}

	/// <summary>
	/// Lays one row at z = zSides around the building columns 0..2: grass at x -1 and 3, ground at
	/// x -2 and 4, outer strips at x -5 and 5 every third row, and a tree on each side with a 1 in
	/// 50 chance.
	/// </summary>
	private void GenerateSides()
	{
		int z = zSides;
		g = (GameObject)Instantiate ( grounds[1], new Vector3 (-1, 0, z) , 
		                              Quaternion.Euler (-90, 0, 0) );			
		g.tag = "Clone";
		g = (GameObject)Instantiate ( grounds[1], new Vector3 (3, 0, z) , 
		                              Quaternion.Euler (-90, 0, 0) );			
		g.tag = "Clone";
		
		if (Random.Range (0, 50) == 0) {
			g = (GameObject)Instantiate (tree, new Vector3 (-0.9f, 0, z), Quaternion.Euler (0, Random.Range (0, 360), 0));			
			g.tag = "Clone";
		}
		
		if (Random.Range (0, 50) == 0) {
			g = (GameObject)Instantiate (tree, new Vector3 (3.9f, 0, z), Quaternion.Euler (0, Random.Range (0, 360), 0));			
			g.tag = "Clone";
		}	
		
		g = (GameObject)Instantiate ( grounds[0], new Vector3 (-2, 0, z) , 
		                              Quaternion.Euler (-90, 0, 0) );			
		g.tag = "Clone";
		g = (GameObject)Instantiate ( grounds[0], new Vector3 (4, 0, z) , 
		                              Quaternion.Euler (-90, 0, 0) );			
		g.tag = "Clone";		

		
		if (z % 3 == 0) {
			g = (GameObject)Instantiate ( grounds[2], new Vector3 (-5, 0, z) , 
			                              Quaternion.Euler (-90, 0, 0) );			
			g.tag = "Clone";
			g = (GameObject)Instantiate ( grounds[2], new Vector3 (5, 0, z) , 
			                              Quaternion.Euler (-90, 0, 0) );			
			g.tag = "Clone";
		}
	}
	
	/// <summary>
	/// Lays plain ground on columns 0..2 for rows startPos to startPos + distance - 1, so (30, 2)
	/// covers z 30 and 31.
	/// </summary>
	private void GenerateFloor(int startPos, int distance)
	{
		// Add floor
		for (int z = startPos; z < startPos + distance; z ++)
		{
			for (int i = 0; i < 3; i ++) 
			{					
				g = (GameObject)Instantiate ( grounds[0], new Vector3 (i, 0, z) , 
				                              Quaternion.Euler (-90, 0, 0) );			
				g.tag = "Clone";
			}
		}
	}

	/// <summary>
	/// Builds the height grid for one building starting at world z buildingPosition, places its
	/// props and returns the z just past its last row.
	/// </summary>
	private int GenerateBuilding(int buildingPosition, bool first)
	{

		// Height of the building
		int m = Random.Range (5, 40);	
		if (Random.Range (0, 2) == 0)
		{
			m = Random.Range (25, 40);	// Double chance that the building is high
		}
		bool waterPark = false;
		// The water park is forced to 40 rows; its grid is flattened to ground further down.
		if (buildingNumber % 20 == 19) {
			m = 40;	
			waterPark = true;
			Debug.Log("Park");
		}
		buildingNumber++;

		// The heights of the ramps
		int[] a = {Random.Range(0, 2), Random.Range(0, 2), Random.Range(0, 2)};
		if(first)
		{
			// Fixed start: 30 rows, with columns 0 and 1 starting at row 1 and column 2 at row 0.
			m = 30;
			a[0] = 1;
			a[1] = 1;
			a[2] = 0;
		}

		// This column always gets height 2 wherever it is built.
		int stop = Random.Range (0, 3);

		
		// Intializing the grid
		parcels = new Parcel[3, m];
		// Each cell needs its own Parcel object before heights are written.
		for(int i = 0; i < m; i ++)
		{
			for(int j = 0; j < 3; j ++)
			{
				parcels[j, i] = new Parcel ();
			}
		}
		
		
		// Filling the grid with the ramps
		Debug.Log(parcels[0,0].height);
		
		// A built cell stays at height 1 with a 1 in 50 chance; otherwise it becomes 2.
		int probBase = 50;
		// For each position in z
		for (int z = 0; z < m; z ++)
		{
			// All covered positions in the beginning of this z
			int overHundered = 0;	// It can't be more than 2
			// Create the first pos as ground. These will be filled optimally.
			parcels[0, z].height = 0;
			parcels[1, z].height = 0;
			parcels[2, z].height = 0;

			// For each position in x
			for (int x = 0; x < 3; x ++)
			{
				// Columns are visited in the order 0, 2, 1, so the middle comes last. If both
				// outer columns reached height 2, overHundered is 2 and the middle is forced to 2
				// as well.
				int overX;	// Set the next x so the in 0 will be the over

				// This is just to have the position above
				if (x == 0) {
					overX = 0;
				} else if (x == 1) {
					overX = 2;
				} else {
					overX = 1;
				}

				// If building in the z
				if (z >= a[overX])
				{
					// We put a base to all of constructed zs.
					parcels[overX, z].height = 1;
					// Sometimes if not base. We also don't want more than one
					// If we don't draw then we are making hills.
					if(first || Random.Range(0, probBase) != 0 || stop == overX || ( overHundered == 2 && overX == 1) )
					{
						// Counts the cells raised to height 2 in this row.
						overHundered ++;
						parcels[overX, z].height = 2;
					}
				}
			}
		}
		
		// make sure that the first one is nice
		if(first)
		{
			// Lowers the front cells of the first building to height 1, so its front rises in
			// steps.
			parcels[2, 0].height = 1;
			parcels[0, 1].height = 1;
			parcels[1, 1].height = 1;
			parcels[2, 1].height = 1;
			parcels[0, 2].height = 1;
		}
		
		// Drawn here so the stairs below can see which height 1 cells get grass.
		bool waterIsGrass = Random.Range (0,2) == 1;

		// The first building skips all shaping and props below and only gets its grass flags.
		if (!first)
		{

			// Ramp shaving around
			int probShavingRamps = 30;
			// Go from top to bottom twice to have more results
			for (int doubleStart = 0; doubleStart < 2; doubleStart++)
			{
				// Go from top to bottom
				for(int createBaseZ = 0; createBaseZ < m; createBaseZ++)
				{
					// Go from left to right
					for(int createBaseX = 0; createBaseX < 3; createBaseX++)
					{
						// A cell counts as alone if any neighbour within the grid is below height
						// 2. Height-2 cells that are alone drop to 1 with a 30% chance on each of
						// the two passes. Because the grid changes in place, later cells see cells
						// already lowered.
						bool isAlone = false;
						if(createBaseX > 0 && parcels[createBaseX - 1, createBaseZ].height < 2){
							isAlone = true;
						}
						if(createBaseX < 2 && parcels[createBaseX + 1, createBaseZ].height < 2){
							isAlone = true;
						}
						// Check if it is the borders or not
						if(createBaseZ > 0 && parcels[createBaseX, createBaseZ - 1].height < 2){
							isAlone = true;
						}
						// Continue if not
						if(createBaseZ < m-1 && parcels[createBaseX, createBaseZ + 1].height < 2){
							isAlone = true;
						}
						// Replace with base if the constructed position is alone fitting for the conditions
						if(isAlone && parcels[createBaseX, createBaseZ].height == 2 && Random.Range(0, 100) < probShavingRamps)
						{
							parcels[createBaseX, createBaseZ].height = 1;
						}
					}
				}
			}
			
			// Get rid of some free standing walls
			bool leftRandomDirection = Random.Range(0, 2) == 1;
			// The lowered run goes in column 0 or column 2 only.
			int walkDirection = 0;
			if (!leftRandomDirection)
			{
				walkDirection = 2;
			}
			// m is at least 5, so both values fall in 0..m-2. Example: m 20, higherm 5 and lowerm
			// 12 lower rows 5..12 to height 1.
			int higherm = Random.Range (0, m-1);
			int lowerm = Random.Range(higherm, m-1);
			// From the higher to lower randomized stop go to left
			for(int freeStanding = higherm; freeStanding <= lowerm; freeStanding ++)
			{
				parcels[walkDirection, freeStanding].height = 1;
			}
			
			// Get rid of some single height pockets
			for(int x = 0; x < 3; x ++)
			{
				for(int z = 0; z < m; z ++)
				{
					// A height-2 cell with no height-2 neighbour in the four directions drops to
					// 1.
					if(parcels[x, z].height == 2)
					{
						bool isFilled = false;
						
						// Check in all four directions if there is other height 2's
						// if yes then doesn't change
						if(x > 0 && parcels[x - 1, z].height == 2)
						{
							isFilled = true;
						}
						if(x < 2 && parcels[x + 1, z].height == 2)
						{
							isFilled = true;
						}
						// Check if it is the borders or not
						if(z > 0 && parcels[x, z - 1].height == 2)
						{
							isFilled = true;
						}
						// Continue if not
						if(z < m-1 && parcels[x, z + 1].height == 2)
						{
							isFilled = true;
						}
						if(!isFilled)
						{
							parcels[x, z].height = 1;
						}
					}
				}
			}
			
			// Flattening after the shaping means the height-2 checks for whirlpool and decor fail
			// in a water park.
			if (waterPark) {
				for(int i = 0; i < m; i ++)
				{
					for(int j = 0; j < 3; j ++)
					{
						parcels[j, i].height = 0;
					}
				}
			}

			// Color changer
			if (waterPark)
			{
				// Placed at the centre of the building, 15 rows in.
				g = (GameObject)Instantiate (colorChanger, new Vector3(1.5f, 0, buildingPosition + 15), Quaternion.Euler (0, 0, 0));
				g.tag = "Clone";
			}
			
			// Fountain
			if (waterPark)
			{
				// Row 5..m-6, which for the 40 row park is 5..34; the middle cell is marked as
				// trap so no other prop uses it.
				int a4 = Random.Range(5, m-5);
				g = (GameObject)Instantiate (fountain, new Vector3(1.5f, 0, buildingPosition + a4 + 0.5f), Quaternion.Euler (0, 0, 0));
				g.tag = "Clone";
				parcels[1, a4].trap = true;
			}
			
			
			// Whirlpool
			int l = 3;
			bool whirlpoolRoomAvailable = false;
			// Skipped when m is 6 or less, since no row would leave room on both sides.
			if(l < m - l)
			{
				// Example: m 20 gives a row in 3..16, and row 10 checks rows 7..12 in all three
				// columns for height 2 and no trap.
				int whiProbZ = Random.Range(l, m-l);
				bool settingRoomAvailable = true;				
				
				for(int x = 0; x < 3; x ++)
				{
					for(int z = whiProbZ - l; z < whiProbZ + l; z ++)
					{
						if(parcels[x, z].height != 2 || parcels[x, z].trap)
						{
							settingRoomAvailable = false;
						}
					}
				}
				if(settingRoomAvailable){
					g = (GameObject)Instantiate (whirlpool, new Vector3(0.5f, 2, buildingPosition+whiProbZ), Quaternion.Euler (0, 0, 0));
					g.tag = "Clone";
					whirlpoolRoomAvailable = true;
					// Marks the middle cell so the parasol checks keep clear of it.
					parcels[1, whiProbZ].trap = true;
				}
			}
			
			// Towel
			if(whirlpoolRoomAvailable){
				for(int j = 0; j < m; j ++)
				{
					// i jumps from 1 to 2, so only the outer columns 0 and 2 get towels.
					for(int i = 0; i < 2; i ++)
					{
						if (i == 1)
						{
							i = 2;
						}
						if(parcels[i, j].height == 2 && Random.Range(0, 40) == 0)
						{
							// Puts the towel at the outer side of the column it lies on.
							float towX;
							if(i == 0)
							{
								towX = 0.043f;
							}
							else
							{
								towX = 2.997f;
							}
							g = (GameObject)Instantiate (towel, new Vector3(towX, 2.22f, buildingPosition + j + 0.5f), Quaternion.Euler (-90, 0, 0));
							g.tag = "Clone";
						}
					}
				}
			}
			
			
			// Parasol
			if(whirlpoolRoomAvailable){
				// Starting at row 2 keeps the z-2 trap checks inside the grid.
				for(int z = 2; z < m ; z ++)
				{
					for(int x = 1; x < 3; x ++)
					{
						// Needs a 2x2 block at height 2, with those four cells and the two cells
						// behind them free of traps.
						if(parcels[x, z].height == 2 && parcels[x, z-1].height == 2 && parcels[x-1, z].height == 2 && parcels[x-1, z-1].height == 2
						   		 && !parcels[x, z].trap && !parcels[x, z-1].trap && !parcels[x-1, z].trap && !parcels[x-1, z-1].trap && !parcels[x, z-2].trap && !parcels[x-1, z-2].trap)
						{
							// Parasol with a 1 in 20 chance; otherwise, at night, a torch with a 1
							// in 50 chance.
							if(Random.Range(0, 20) == 0)
							{
								g = (GameObject)Instantiate (parasol, new Vector3(x, 2, buildingPosition + z), Quaternion.Euler (-90, 0, 0));
								g.tag = "Clone";
							}
							else if(day < 0.5f && Random.Range (0, 50) == 0)
							{
								g = (GameObject)Instantiate (torch, new Vector3(x, 2, buildingPosition + z), Quaternion.Euler (0, 0, 0));
								g.tag = "Clone";
							}
						}
					}
				}
			}
			
			
			/**
			 * Add decor on the constructed ramp if there is room to.
			 */
			if (!whirlpoolRoomAvailable)
			{
				// Chimney
				if(2 < m - 2)
				{
					// The row chiZ is kept between 2 and m-3 so the checks two rows either side
					// stay in range.
					int chiZ = Random.Range(2, m-2);
					// Any column; the chimney needs five rows centred on chiZ at height 2 with no
					// traps, and marks its cell.
					int chiX = Random.Range(0, 3);
					// If the base is in the area it wont destroy anything
					if(
						parcels[chiX, chiZ].height == 2 && parcels[chiX, chiZ - 1].height == 2
						&& parcels[chiX, chiZ + 1].height == 2 && parcels[chiX, chiZ - 2].height == 2
						&& parcels[chiX, chiZ + 2].height == 2
						
						&& !parcels[chiX, chiZ].trap && !parcels[chiX, chiZ - 1].trap
						&& !parcels[chiX, chiZ + 1].trap && !parcels[chiX, chiZ - 2].trap
						&& !parcels[chiX, chiZ + 2].trap)
					{
						parcels[chiX, chiZ].trap = true;
						g = (GameObject)Instantiate (chimney, new Vector3(chiX, 2, buildingPosition + chiZ), Quaternion.Euler (0, 0, 0));
						g.tag = "Clone";
					}
				}
				
				// Streetbanch
				if(2 < m - 2)
				{
					int strZ = Random.Range(2, m-2); // IMPORTANT!!! Doesn't work with trivial sized buildings. Would crash.
					// Only an outer column is used, so the re-roll maps 1 to 2.
					int strX = Random.Range(0, 2);
					if(strX == 1){
						strX = 2;
					}
					Debug.Log("Streetbanch");
					// The five rows around strZ must be all at height 2 or all at ground level.
					if(
						(	// Height of 2 or
							parcels[strX, strZ].height == 2 && parcels[strX, strZ - 1].height == 2
							&& parcels[strX, strZ + 1].height == 2 && parcels[strX, strZ - 2].height == 2
							&& parcels[strX, strZ + 2].height == 2
						) || (	// 0 height is okay.
							parcels[strX, strZ].height == 0 && parcels[strX, strZ - 1].height == 0
							&& parcels[strX, strZ + 1].height == 0 && parcels[strX, strZ - 2].height == 0
							&& parcels[strX, strZ + 2].height == 0
						))
					{
						if(!parcels[strX, strZ].trap && !parcels[strX, strZ - 1].trap
							&& !parcels[strX, strZ + 1].trap && !parcels[strX, strZ - 2].trap
							&& !parcels[strX, strZ + 2].trap)
						{
							Debug.Log("Streetbanch2");
							parcels[strX, strZ].trap = true;
							// Left column: x 0.5, rotated 90 about y. Right column: x 2.5, rotated
							// 270. The y position uses the cell height, so it stands on a roof or
							// on the ground.
							float realX = 0;
							int rotX = 0;
							int rotY = 0;
							if(strX == 2){
								realX = 2.5f;
								rotX = 270;
								rotY = 270;
							}
							if(strX == 0){
								realX = 0.5f;
								rotX = 270;
								rotY = 90;
							}
								g = (GameObject)Instantiate (streetbanch, new Vector3(realX, parcels[strX, strZ].height, buildingPosition + strZ), Quaternion.Euler (rotX, rotY, 0));
							g.tag = "Clone";
						}
					}
				}
				
				// Planks
				if(2 < m - 2)
				{
					// The row runs from 2 to m-3 so the checks at plaZ-2 and plaZ+2 stay in range.
					int plaZ = Random.Range(2, m-2);
					// If the base is in the area it wont destroy anything
					
					int plaX = Random.Range(0, 2);
					// Left or right
					if(plaX == 0 && parcels[0, plaZ].height == 2 && parcels[1, plaZ].height == 2
					   && !parcels[2, plaZ - 2].trap && !parcels[2, plaZ - 1].trap
					   && !parcels[2, plaZ + 1].trap && !parcels[2, plaZ + 2].trap
					   && !parcels[0, plaZ].trap && !parcels[1, plaZ].trap && !parcels[2, plaZ].trap && !parcels[0, plaZ+1].trap)
					{
						// The two spanned cells of this row are marked as trap.
						parcels[plaX, plaZ].trap = true;
						g = (GameObject)Instantiate (planks, new Vector3(plaX, 2, buildingPosition + plaZ + 0.5f), Quaternion.Euler (0, 0, 0));
						g.tag = "Clone";
						parcels[0, plaZ].trap = true;
						parcels[1, plaZ].trap = true;
					}
					if(plaX == 1 && parcels[1, plaZ].height == 2 && parcels[2, plaZ].height == 2
					   && !parcels[0, plaZ - 2].trap && !parcels[0, plaZ - 1].trap
					   && !parcels[0, plaZ + 1].trap && !parcels[0, plaZ + 2].trap
					   && !parcels[0, plaZ].trap && !parcels[1, plaZ].trap && !parcels[2, plaZ].trap && !parcels[2, plaZ+1].trap)
					{
						parcels[plaX, plaZ].trap = true;
						g = (GameObject)Instantiate (planks, new Vector3(plaX, 2, buildingPosition + plaZ + 0.5f), Quaternion.Euler (0, 0, 0));
						g.tag = "Clone";
						parcels[1, plaZ].trap = true;
						parcels[2, plaZ].trap = true;
					}
				}
			}
			
			// Add flower pots
			for(int z = 0; z < m-1; z ++)
			{
				// z stops at m-2 so the z + 1 check stays inside the grid. A pot goes with a 1 in
				// 3 chance on a height-1 cell that has a height-2 cell beside it and one in the
				// next row.
				for(int x = 0; x < 3; x ++)
				{
					if(x < 2 && parcels[x, z].height == 1 && parcels[x + 1, z].height == 2 && parcels[x, z + 1].height == 2 && Random.Range(0, 3) == 0)
					{
						g = (GameObject)Instantiate (flowerPot, new Vector3(x + 0.9f, 1, buildingPosition + z + 0.9f), Quaternion.Euler (0, 0, 0));
						g.tag = "Clone";
					}
					if(x > 0 && parcels[x, z].height == 1 && parcels[x - 1, z].height == 2 && parcels[x, z + 1].height == 2 && Random.Range(0, 3) == 0)
					{
						g = (GameObject)Instantiate (flowerPot, new Vector3(x + 0.1f, 1, buildingPosition + z + 0.9f), Quaternion.Euler (0, 0, 0));
						g.tag = "Clone";
					}
				}
			}
			
			
			
			// 1 move
			int x1 = 0;
			// Stairs on column 0 need this row and the previous one at height 1, and no grass on
			// height 1. The stairs flag suppresses the handrail there.
			int z1 = Random.Range (1, m);
			if (parcels [x1, z1].height == 1 && parcels [x1, z1 - 1].height == 1 && !waterIsGrass) {
				g = (GameObject)Instantiate (stairs, new Vector3 (x1, 0, buildingPosition + z1), Quaternion.Euler (0, 0, 0));
				g.tag = "Clone";
				parcels [x1, z1].stairs = true;
			}
			
			//3 move
			x1 = 2;
			z1 = Random.Range (1, m);
			if (parcels [x1, z1].height == 1 && parcels [x1, z1 - 1].height == 1 && !waterIsGrass) {
				// The right column copy is shifted one unit along x and mirrored by the negative x
				// scale.
				g = (GameObject)Instantiate (stairs, new Vector3 (x1 + 1, 0, buildingPosition + z1), Quaternion.Euler (0, 0, 0));
				g.transform.localScale = new Vector3(-1,1,1);
				g.tag = "Clone";
				parcels [x1, z1].stairs = true;
			}
			
		}	//End of if(!first)		
			
		// Check for live things in the ramps.
		
		for (int z = 0; z < m; z ++)
		{
			// All covered positions in the beginning of this z
			for(int x = 0; x < 3; x++)
			{
				// Grass covers every raised cell of the first building. Elsewhere it covers
				// height-2 cells, plus height-1 cells when waterIsGrass; ground cells never get
				// grass.
				if ( (first && parcels[x,z].height > 0)
				    || parcels[x,z].height == 2 
				    || (parcels[x,z].height == 1 && waterIsGrass ) )
				{
					parcels [x,z].grass = true;
				}
			}
		}

		// Return the board edge
		return m + buildingPosition;
	}
	
	/// <summary>
	/// Builds row z of the current grid at world z buildingPosition + z and records each cell's
	/// highest block for BuildingFinish.
	/// </summary>
	private void MakeConcretes(int buildingPosition, int z)
	{
		GameObject c;
		for(int x = 0; x < 3; x ++)
		{
			int heigth = 0;
			// Ground cells get a plain tile and no block.
			if(parcels[x, z].height == 0){
				c = (GameObject)Instantiate (grounds[0], new Vector3(x, 0, buildingPosition + z), Quaternion.Euler (-90, 0, 0));
				c.tag = "Clone";
			}
			
			if (parcels [x, z].height >= 1) 
			{
				bool makeBase = true; // Don't make a base for the ramps, they will be done when the ramp comes
				// So you can call it special base
				if (z > 0 && parcels [x, z - 1].height >= 1 && parcels [x, z].height == 2) {
					makeBase = false;
				}
				if (makeBase) {
					c = (GameObject)Instantiate (concrete, new Vector3 (x, 0, buildingPosition + z), Quaternion.Euler (0, 0, 0));
					c.tag = "Clone";
					// heigth tracks the highest block placed in this cell, so doors and windows go
					// only on the top block.
					heigth = 1;
					HideEdges (c);
					// The row count is passed so MakeEdges can treat the last row as the back
					// border.
					MakeEdges (c, x, z, 1, parcels.GetLength(1));
					parcels[x,z].heighestConcrete = c;
				}
			}
			
			if (parcels [x, z].height == 2) 
			{
				c = (GameObject)Instantiate (concrete, new Vector3 (x, 1, buildingPosition + z), Quaternion.Euler (0, 0, 0));
				c.tag = "Clone";
				heigth = 2;
				HideEdges (c);
				MakeEdges (c, x, z, 2, parcels.GetLength(1));
				parcels [x, z].heighestConcrete = c;
			}
			
			// Make grass
			if (parcels [x, z].grass) 
			{
				// Grass sits 0.01 above the cell's top surface.
				c = (GameObject)Instantiate (grounds[1], new Vector3 (x, parcels[x, z].height + 0.01f, buildingPosition + z), 
				                                                    Quaternion.Euler (-90, 0, 0));
				c.tag = "Clone";
			}
			
			// Make the handrails in the left
			if (parcels [0, z].height > 0 && !parcels[0, z].stairs) 
			{
				// Handrails sit one unit below the cell's height in the outer columns and are
				// skipped where stairs were placed.
				c = (GameObject)Instantiate (handrail, new Vector3 (0, parcels [0, z].height - 1, buildingPosition + z), 
				                                             Quaternion.Euler (0, 0, 0));
				c.tag = "Clone";
			}
			
			// Make the handrails in the right
			if (parcels [2, z].height > 0 && !parcels[2, z].stairs) 
			{
				c = (GameObject)Instantiate (handrail, new Vector3 (2.95f, parcels [2, z].height - 1, buildingPosition + z), 
				                                             Quaternion.Euler (0, 0, 0));
				c.tag = "Clone";
			}
			
			// Make windows and doors
			bool decorationAllowed;	// Decoration is to be setted later
			// Decorates level h only when it is the top block of this cell.
			for(int h = 1; h <= 2; h ++)
			{
				if(parcels[x, z].height >= h && heigth == h)
				{
					decorationAllowed = true;
					// Door
					if(z >= 3 && parcels[x, z - 1].height < h && parcels[x, z - 2].height < h
					   && parcels[x, z - 3].height < h && Random.Range(0, 2) == 0)
					{
						c = (GameObject)Instantiate (door, new Vector3(x, h-1, buildingPosition+z-0.02f), Quaternion.Euler(0, 0, 0));
						c.tag = "Clone";
						decorationAllowed = false;
					}
					
					// Window
					if(decorationAllowed && Random.Range(0, 5) == 0)
					{
						// The window variant is picked from the current brightness when the row is
						// built.
						if(day > 0.5f)
						{
							c = (GameObject)Instantiate (window, new Vector3(x, h-1, buildingPosition+z-0.02f), Quaternion.Euler(0, 0, 0));
						}
						else
						{
							c = (GameObject)Instantiate (windowNight, new Vector3(x, h-1, buildingPosition+z-0.02f), Quaternion.Euler(0, 0, 0));
						}
						c.tag = "Clone";
					}
				}	
			}
		}
	}

	/*
	 * Build some pieces in to the building so the edges come a bit nicer. 
	 */
	private void BuildingFinish()
	{
		// Scans each 2x2 block of cells. A corner piece is turned on for a grass cell when its two
		// neighbours in the block share its height and the diagonal cell is lower. Example: cells
		// (0,5), (1,5) and (0,6) at height 2 and (1,6) at height 1 turn on CubeBR of (0,5).
		for(int z = 0; z < parcels.GetLength(1) - 1; z ++)
		{
			for(int x = 0; x < 2; x ++)
			{
				if(parcels[x, z].height == parcels[x+1, z].height
				   && parcels[x, z].height == parcels[x, z+1].height
				   && parcels[x, z].height > parcels[x+1, z+1].height
				   && parcels[x, z].grass)
				{
					parcels[x, z].heighestConcrete.transform.Find("CubeBR").gameObject.SetActive(true);
				}
				if(parcels[x, z+1].height == parcels[x+1, z+1].height
				   && parcels[x, z+1].height == parcels[x, z].height
				   && parcels[x, z+1].height > parcels[x+1, z].height
				   && parcels[x, z+1].grass)
				{
					parcels[x, z+1].heighestConcrete.transform.Find("CubeFR").gameObject.SetActive(true);
				}
				if(parcels[x+1, z].height == parcels[x, z].height
				   && parcels[x+1, z].height == parcels[x+1, z+1].height
				   && parcels[x+1, z].height > parcels[x, z+1].height
				   && parcels[x+1, z].grass)
				{
					parcels[x+1, z].heighestConcrete.transform.Find("CubeBL").gameObject.SetActive(true);
				}
				if(parcels[x+1, z+1].height == parcels[x+1, z].height
				   && parcels[x+1, z+1].height == parcels[x, z+1].height
				   && parcels[x+1, z+1].height > parcels[x, z].height
				   && parcels[x+1, z+1].grass)
				{
					parcels[x+1, z+1].heighestConcrete.transform.Find("CubeFL").gameObject.SetActive(true);
				}
			}
		}
		
		for(int z = 0; z < parcels.GetLength(1); z ++)
		{
			for(int x = 0; x < 3; x ++)
			{

				// Ground cells have no block, so their reference stays null.
				if(parcels[x,z].heighestConcrete != null){
					KillEdges (parcels[x, z].heighestConcrete);
				}
			}
		}
	}

	// Uncover the edges on top.
	private void MakeEdges(GameObject c, int x, int z, int height, int length)
	{
		
		// Works only on the block at the cell's own height, and only for grass cells. Each side
		// that lies on the grid border or faces a lower neighbour gets its edge plus both of its
		// corners, so cell x 0, z 0 gets the left and front sets.
		if(parcels[x, z].height == height && parcels[x, z].grass)
		{
			// Left
			if(x == 0)
			{
				c.transform.Find("CubeL").gameObject.SetActive(true);
				c.transform.Find("CubeFL").gameObject.SetActive(true);
				c.transform.Find("CubeBL").gameObject.SetActive(true);
			}
			if(x > 0 && parcels[x - 1, z].height < height)
			{
				c.transform.Find("CubeL").gameObject.SetActive(true);
				c.transform.Find("CubeFL").gameObject.SetActive(true);
				c.transform.Find("CubeBL").gameObject.SetActive(true);
			}
			
			// Right
			if(x == 2)
			{
				c.transform.Find("CubeR").gameObject.SetActive(true);
				c.transform.Find("CubeBR").gameObject.SetActive(true);
				c.transform.Find("CubeFR").gameObject.SetActive(true);
			}
			if(x < 2 && parcels[x + 1, z].height < height)
			{
				c.transform.Find("CubeR").gameObject.SetActive(true);
				c.transform.Find("CubeBR").gameObject.SetActive(true);
				c.transform.Find("CubeFR").gameObject.SetActive(true);
			}
			
			// Bottom
			if(z == 0)
			{
				c.transform.Find("CubeF").gameObject.SetActive(true);
				c.transform.Find("CubeFL").gameObject.SetActive(true);
				c.transform.Find("CubeFR").gameObject.SetActive(true);
			}
			if(z > 0 && parcels[x, z - 1].height < height)
			{
				c.transform.Find("CubeF").gameObject.SetActive(true);
				c.transform.Find("CubeFL").gameObject.SetActive(true);
				c.transform.Find("CubeFR").gameObject.SetActive(true);
			}
			
			// Top (position wise)
			if(z == length - 1)
			{
				c.transform.Find("CubeB").gameObject.SetActive(true);
				c.transform.Find("CubeBL").gameObject.SetActive(true);
				c.transform.Find("CubeBR").gameObject.SetActive(true);
			}
			if(z < length - 1 && parcels[x, z + 1].height < height)
			{
				c.transform.Find("CubeB").gameObject.SetActive(true);
				c.transform.Find("CubeBL").gameObject.SetActive(true);
				c.transform.Find("CubeBR").gameObject.SetActive(true);
			}
		}
	}
	
	// Hide edges
	// For optimization and also because there is some z-fighting going on.
	private void HideEdges(GameObject c)
	{
		// Every block starts with all eight edge children switched off, so MakeEdges and
		// BuildingFinish switch on only what they need.
		c.transform.Find("CubeF").gameObject.SetActive(false);
		c.transform.Find("CubeB").gameObject.SetActive(false);
		c.transform.Find("CubeL").gameObject.SetActive(false);
		c.transform.Find("CubeR").gameObject.SetActive(false);
		
		c.transform.Find("CubeFL").gameObject.SetActive(false);
		c.transform.Find("CubeFR").gameObject.SetActive(false);
		c.transform.Find("CubeBL").gameObject.SetActive(false);
		c.transform.Find("CubeBR").gameObject.SetActive(false);
	}
	
	private void KillEdges(GameObject c)
	{
		// Removes each edge child that is still inactive once the building is finished.
		if (!c.transform.Find ("CubeF").gameObject.active) {
			Destroy (c.transform.Find ("CubeF").gameObject);
		}
		if (!c.transform.Find ("CubeB").gameObject.active) {
			Destroy (c.transform.Find ("CubeB").gameObject);
		}
		if (!c.transform.Find ("CubeL").gameObject.active) {
			Destroy (c.transform.Find ("CubeL").gameObject);
		}
		if (!c.transform.Find ("CubeR").gameObject.active) {
			Destroy (c.transform.Find ("CubeR").gameObject);
		}
		
		if (!c.transform.Find ("CubeFL").gameObject.active) {
			Destroy (c.transform.Find ("CubeFL").gameObject);
		}
		if (!c.transform.Find ("CubeFR").gameObject.active) {
			Destroy (c.transform.Find ("CubeFR").gameObject);
		}
		if (!c.transform.Find ("CubeBL").gameObject.active) {
			Destroy (c.transform.Find ("CubeBL").gameObject);
		}
		if (!c.transform.Find ("CubeBR").gameObject.active) {
			Destroy (c.transform.Find ("CubeBR").gameObject);
		}
	}

	// Counts the amount of distance walked since the ego's start position
	public int GetPoints()
	{
		// Distance is scaled by 3 and truncated, so 10.4 units give 31 points.
		return (int)((ego.GetComponent<Ego>().rb.position.z - ego.GetComponent<Ego>().startPositionZ)*3f);
	}
	
	public void Save()
	{
		// The record only ever rises. The whole datapool is then written as JSON, replacing
		// save.dat.
		if (GetPoints() > datapool.record_points) {
			datapool.record_points = GetPoints();
		}
		File.WriteAllText (Application.persistentDataPath + "/save.dat", JsonUtility.ToJson (datapool));
		Debug.Log ("Game saved.");
	}
	
	public void Load ()
	{
		// A missing file, malformed JSON or a null result all leave a fresh PlayerData.
		if (File.Exists (Application.persistentDataPath + "/save.dat"))
		{
			try
			{
				datapool = JsonUtility.FromJson<PlayerData>(File.ReadAllText (Application.persistentDataPath + "/save.dat"));
			}
			catch (System.ArgumentException)
			{
				datapool = null;
			}
			if (datapool == null)
			{
				datapool = new PlayerData();
			}
		}
		else
		{	
			datapool = new PlayerData();
		}
	}
	

}
