/*
 * Switches the UI between menu, game and end screens and picks the matching camera root.
 * setDisplay hides all three panels and re-enables the one for the new display name. It also
 * reports the name to the analytics component. Entering "end" starts a 0.5 second delay, and
 * FixedUpdate then moves on to "endReal", which shows the score and a crash sentence. Update
 * copies the current points into the game panel every frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CanvasScript : MonoBehaviour {

	private Ego ego;
	private GameManager gameManager;
	private Camera cameraGame;
	private Camera cameraMenu;
	private GameObject goCameraMenu;
	private GameObject goCameraGame;
	/// <summary>
	/// Other scripts read this string: CameraScript only shakes and Ego only keeps forward speed
	/// while it is "game".
	/// </summary>
	public string display;
	public string oldDisplay;
	public bool inWarteschleife = false;
	public GoogleAnalyticsV3 googleAnalytics;

	private float endTime = 0f;
	/// <summary>
	/// Set only by entering "end"; entering any other display clears it, which cancels the pending
	/// switch to "endReal".
	/// </summary>
	private bool showEndForReal = false;

	public void ShowAd () {

	}
	
	// Use this for initialization
	void Start () {
	
		cameraGame = transform.Find ("/CameraGame/C").GetComponent<Camera> ();
		cameraMenu = transform.Find ("/CameraMenu/C").GetComponent<Camera> ();
		goCameraGame = transform.Find ("/CameraGame").gameObject;
		goCameraMenu = transform.Find ("/CameraMenu").gameObject;
		ego = transform.Find ("/Ego").GetComponent <Ego> ();
		gameManager = transform.Find ("/GameManager").GetComponent <GameManager> ();

		// oldDisplay is still null after this first call.
		setDisplay ("menu");
	
	}

	public void setDisplay (string d) {

		oldDisplay = display;
		display = d;

		googleAnalytics.LogScreen(d); 

		// All three panels are hidden first, so a display name with no branch below, such as
		// "hints", leaves none of them visible.
		transform.Find ("Game").gameObject.SetActive (false);
		transform.Find ("End").gameObject.SetActive (false);
		transform.Find ("Menu").gameObject.SetActive (false);

		if (display == "menu") {

			transform.Find ("Menu").gameObject.SetActive (true);
			// The record is written into a TextMesh found by an absolute path, outside this
			// canvas.
			transform.Find ("/AdditionalUI/Record/Value").GetComponent<TextMesh>().text = gameManager.datapool.record_points.ToString();

			SetCam (display);

		} 

		if (display == "game") {

			transform.Find ("Game").gameObject.SetActive (true);

			SetCam (display);
			
		} 

		if (display == "hints") {



		} 

		if (display == "end") {
		
			showEndForReal = true;
			endTime = Time.time;

		}

		else {
		
			showEndForReal = false;

		}

		if (display == "endReal") {
			
			showEndForReal = false;

			Debug.Log ("End");
			transform.Find ("End").gameObject.SetActive (true);

			string[] Sentences = {"You crashed!", "Sometimes this happens...", "You should try it again!", "Well, that hurt!", "The slide is full of traps.", "Next time, be more careful!", "Ouch!"};

			// The int overload excludes the upper bound, so the index is 0 to 6.
			int zufall =  UnityEngine.Random.Range ( 0, Sentences.Length );

			transform.Find ("End/Points/Value").GetComponent<Text>().text = gameManager.GetPoints().ToString();

			// The sentence changes each time endReal is entered from end, after a crash.
			if (oldDisplay == "end") {

				transform.Find ("End/EndString").GetComponent<Text>().text = Sentences[zufall];

			}

		} 
		
	}

	void SetCam (string s) {

		// Any other name leaves both camera roots as they were.
		if (s == "game") {

			goCameraMenu.SetActive (false);
			goCameraGame.SetActive (true);
			
		}

		if (s == "menu") {
			
			goCameraMenu.SetActive (true);
			goCameraGame.SetActive (false);
			
		}

	}
	
	// Update is called once per frame
	void Update () {

		transform.Find ("Game/Points").GetComponent<Text>().text = gameManager.GetPoints().ToString();

	}

	void FixedUpdate () {

		// Example: "end" set at 10.0 s switches to "endReal" at the first physics step after 10.5
		// s.
		if (Time.time - endTime > 0.5f && showEndForReal) {

			setDisplay("endReal");

		}

	}

	IEnumerator waitforit(float x, int i){

		inWarteschleife = true;

		yield return new WaitForSeconds(x);
		
		//In diesem Bereich wird ausgef√ºhrt, was nach dem warten passieren soll.
		inWarteschleife = false;

	}
}
