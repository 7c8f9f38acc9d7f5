/*
 * Moves this camera sideways with the player's lane and adds short shakes. Each physics step it
 * reads Ego.pathAim, eases its own sideways offset toward a matching value and turns the view
 * against that offset. While mode is "menu" it places itself 8.5 units behind the player. Shake
 * only arms the jitter while the canvas shows "game".
 */
using UnityEngine;

public class CameraScript : MonoBehaviour {

	private GameObject ego;
	private GameObject game;
	private string mode = "menu";
	private float camPosX = 0f;
	private float camRotY = 0f;
	private float shakeX = 0f;
	private float shakeY = 0f;
	private float shakeStartTime = 0f;


	// Use this for initialization
	void Start () {

		ego = transform.Find ("/Ego").gameObject;
		game = transform.Find ("/GameManager").gameObject;
		
	}

	public void Shake () {

		if (transform.Find ("/Canvas").GetComponent<CanvasScript> ().display == "game") {
		
			shakeStartTime = Time.time;


		}

	}

	public void SetMode (string s) {

		mode = s;

	}
	
	// Update is called once per frame
	void FixedUpdate () {

		// For 0.3 seconds after the last Shake, every physics step adds a new random offset of up
		// to 0.05 on each axis.
		if (Time.time < shakeStartTime + 0.3f) {
		
			shakeX = Random.Range(-0.05f, 0.05f);
			shakeY = Random.Range(-0.05f, 0.05f);

		}

		else {

			shakeX = 0f;
			shakeY = 0f;

		}

		float camPosXaim = 0f;
		float camGrowXOffset = 0f; //Shows into Z direction in the beginning
		float camGrowXOffsetAim = 0f; //Shows into Z direction in the beginning

		if (ego.GetComponent <Ego> ().pathAim == 0) {
		
			camPosXaim = -0.7f;
		
		}

		if (ego.GetComponent <Ego> ().pathAim == 1) {
			
			camPosXaim = 0f;
			
		}

		if (ego.GetComponent <Ego> ().pathAim == 2) {
			
			camPosXaim = 0.7f;
			
		}

		// Moves 0.04 per physics step, so going from lane 0 to lane 2 (-0.7 to 0.7) takes about 35
		// steps.
		if (camPosXaim > camPosX)	{ camPosX += 0.04f; }

		if (camPosXaim < camPosX)	{ camPosX -= 0.04f; }

		// For example, camPosX 0.7 gives a yaw of -3.5 degrees.
		camRotY = -camPosX * 5f;

		//Mode Menu
		if (mode == "menu") {

			gameObject.transform.position = new Vector3((camPosX + shakeX + camGrowXOffset + 1.5f), 7f + shakeY, 
			                                            ego.transform.position.z - 8.5f);
			gameObject.transform.rotation = Quaternion.Euler(25f, camRotY, gameObject.transform.eulerAngles.z);

		}
		
	
	}
}
