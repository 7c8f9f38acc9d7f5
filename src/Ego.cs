/*
 * Drives the player runner across three lanes. HandleInput turns touch swipes and keys into Move
 * codes, which only set intents such as a target lane, a buffered jump or a fast fall. FixedUpdate
 * then applies them through the Rigidbody: it handles climbing, resets forward speed while the
 * canvas shows "game", detects landing, then jumps and lane movement. Blocked sideways moves and
 * failed climbs call CameraScript.Shake and GameManager, which may slow the run or end the game.
 */
using UnityEngine;

public class Ego : MonoBehaviour {

	public int startPositionZ = 10;

	private GameObject cam;
	private GameObject game;
	private Animator anim;
	public Rigidbody rb;
	private CanvasScript can;
	public int path = 1;      // The current path; determines the aim.
	/// <summary>
	/// Lanes 0 to 2 sit at x = lane + 0.5, so lane 1 is at x = 1.5.
	/// </summary>
	public int pathAim = 1;   // The current aimed path

	private bool fastFall = false;
	private float deltaTime;
	private bool moving = false;

	private bool climbing = false;
	private bool climbingOrdered = false;
	private float climbingStartZ;

	/// <summary>
	/// Time of the last jump order; a jump stays buffered for 0.5 seconds and 0 means none is
	/// pending.
	/// </summary>
	private float jumpOrderedTime = 0f;

	Vector2 fingerStartPos = Vector2.zero;
	float fingerStartTime = 0f;
	/// <summary>
	/// True from a touch's start until it has produced one swipe, so each touch yields at most one
	/// Move.
	/// </summary>
	bool isSwipe = false;
	float minSwipeDist = 5f;
	float maxSwipeTime = 0.5f;


	private bool m_IsGrounded;
	private Vector3 m_GroundNormal;
	private float m_GroundCheckDistance = 0.2f;

	// Use this for initialization
	void Start () {

		anim = gameObject.GetComponent<Animator> ();
		rb = gameObject.GetComponent<Rigidbody> ();

		cam = transform.Find ("/CameraGame/C").gameObject;
		game = transform.Find ("/GameManager").gameObject;

		can = transform.Find ("/Canvas").GetComponent<CanvasScript> ();
		
		path = 1;
		pathAim = 1;

		ResetEgo ();

	}

	public void StartRun () {

		path = 1;
		pathAim = 1;

		Debug.Log ("Start Run; z = " + startPositionZ);

		// x 1.5 is lane 1; turning off isKinematic hands the body back to physics.
		rb.position = new Vector3 (1.5f, 3.5f, startPositionZ);
		rb.isKinematic = false;

		anim.SetBool ("jump", false);
		anim.SetBool ("climbing", false);
		anim.SetBool ("idle", false);
		anim.SetBool ("roll", false);
		anim.SetBool ("fallBack", false);
		anim.SetBool ("fallOver", false);

		climbingOrdered = false;
		climbing = false;

		SetSpeed (5);

		Debug.Log ("Start Run");

	}

	public void ResetEgo () {

		rb.position = new Vector3 (1.5f, 1f, 0.1f);

	}

	public void SetEgoToGameOver () {

		// Kinematic stops physics moving the body, so the zero velocity stays.
		rb.isKinematic = true;
		rb.velocity = new Vector3 (0f, 0f, 0f);

		Debug.Log ("Set Ego to Game Over.");

		// If something blocks the forward ray at 0.65 height, the fall-back animation plays;
		// otherwise the fall-over one plays.
		if (CheckClimbUpPossibility () == false) {
		
			anim.SetBool ("fallBack", true);
		
		}

		else {

			anim.SetBool ("fallOver", true);


		}

	}

	// Update is called once per frame
	void Update () {

		deltaTime = Time.deltaTime;

		HandleInput ();



	}

	void DeactivateRoll (){

		Debug.Log ("End of Roll!");

		anim.SetBool ("roll", false);

		// Restores the full standing capsule that landing from a fast fall halves.
		gameObject.GetComponent<CapsuleCollider> ().height = 2f;
		gameObject.GetComponent<CapsuleCollider> ().center = new Vector3 (0f, 1f, 0f);

	}

	void FixedUpdate () {

		// A body that drops below -0.2 is lifted to y 2.2 at the same x and z.
		if (rb.position.y < -0.2f) {
		
			rb.position = new Vector3 (rb.position.x, 2.2f, rb.position.z);
		
		}

		// This runs before SetSpeed, so it sees the forward velocity the physics step left; an
		// obstacle in front has pushed it below 0.1.
		CheckIfClimbUpShouldBeDone ();

		if (can.display == "game") {
		
			SetSpeed (5);

		}

		CheckGroundStatus();

		if (m_IsGrounded && fastFall == true) {

			fastFall = false;
			anim.SetBool("roll", true);

			// Half-height capsule for the roll; DeactivateRoll undoes it on the next jump order.
			gameObject.GetComponent<CapsuleCollider> ().height = 1f;
			gameObject.GetComponent<CapsuleCollider> ().center = new Vector3 (0f, 0.5f, 0f);

		}

		//Falling down if necessary
		if (fastFall == true) {
		
			rb.velocity = new Vector3 (rb.velocity.x, -15f, rb.velocity.z);
		}

		JumpFixedUpdate ();

		bool recoverd = true;

		//Lateral movement:
		//Did he stop_horizontal ?
		if (Mathf.Abs (rb.velocity.x) < 0.1) {
		
			// A lateral speed near zero while a lane move is running means something blocked the
			// move.
			recoverd = false;
		
		}

		//Did he reach its path ?
		if (Mathf.Abs(rb.position.x - 0.5f - pathAim) < 0.1f) {

			path = pathAim;
			rb.velocity = new Vector3(0f, rb.velocity.y, rb.velocity.z);
			rb.position = new Vector3 (pathAim + 0.5f, rb.position.y, rb.position.z);
			moving = false;

		}

		else {

			// moving is only true from the previous step, so the first step of a move is never
			// judged as blocked.
			if (moving == true && recoverd == false) {
			
				Debug.Log ("ASD");
				cam.GetComponent <CameraScript> ().Shake ();
				game.GetComponent <GameManager> ().SetBackToMinimumSpeed ();
				pathAim = path;

			}

			moving = true;

			if (rb.position.x - 0.5f < pathAim) {

				rb.velocity = new Vector3(5f, rb.velocity.y, rb.velocity.z);

			}

			if (rb.position.x - 0.5f > pathAim) {

				rb.velocity = new Vector3(-5f, rb.velocity.y, rb.velocity.z);

			}

		}





	}

	void HandleInput () {

		if (Input.touchCount > 0) {
		
			// A swipe needs a Moved phase within 0.5 seconds of Began and more than 5 screen
			// pixels of travel; the larger axis sets its direction.
			foreach (Touch touch in Input.touches) {
			
				switch (touch.phase) {
				
				case TouchPhase.Began:
					if (isSwipe == false) {
			
						isSwipe = true;
				
						fingerStartTime = Time.time;
						fingerStartPos = touch.position;
				
					}
			
					break;
					
				case TouchPhase.Canceled:
					isSwipe = false;
					break;
					
				case TouchPhase.Ended:
					isSwipe = false;
					break;
					
				case TouchPhase.Moved:
					float gestureTime = Time.time - fingerStartTime;
					float gestureDist = (touch.position - fingerStartPos).magnitude;
					
					if (isSwipe && gestureTime < maxSwipeTime && gestureDist > minSwipeDist) {
						isSwipe = false;

						Vector2 direction = touch.position - fingerStartPos;
						Vector2 swipeType = Vector2.zero;
						
						if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y)) {
							// the swipe is horizontal:
							swipeType = Vector2.right * Mathf.Sign(direction.x);
						} else {
							// the swipe is vertical:
							swipeType = Vector2.up * Mathf.Sign(direction.y);
						}

						if (swipeType.x != 0.0f) {
							if (swipeType.x > 0.0f) {
								// MOVE RIGHT
								Move(1);
							} else {
								// MOVE LEFT
								Move(3);
							}
						}
						
						if (swipeType.y != 0.0f) {
							if (swipeType.y > 0.0f) {
								// MOVE UP
								Move(0);
							} else {
								// MOVE DOWN
								Move(2);
							}
						}
					}
					break;
				}

			}

		}

		if(Input.GetKeyDown ("space")) {
		}
		
		//Move Left
		if (Input.GetKeyDown ("a")) {
			Move(3);
		}
		
		//Fastfall
		if (Input.GetKeyDown ("s")) {
			Move(2);
		}
		
		//Move Right
		if (Input.GetKeyDown ("d")) {
			Move(1);
		}
		
		//Jump Works!
		if (Input.GetKeyDown ("w")) {
			Move(0);
		}

		//Fastfall
		if (Input.GetKeyDown ("x")) {
			Move(2);
		}
		
		if (Input.GetKeyDown ("m")) {
		}

		if (Input.GetKeyDown ("z")) {
			rb.velocity = new Vector3(rb.velocity.x, 10f, rb.velocity.z);
		}

		if (Input.GetKeyDown ("t")) {
			// Time runs 20 times faster only while t is held.
			Time.timeScale = 20f;
		}

		if (Input.GetKeyUp ("t")) {
			Time.timeScale = 1f;
		}

		if (Input.GetKeyDown ("0")) {
		}

		if (Input.GetKeyDown ("i")) {
		}

		if (Input.GetKeyDown ("k")) {
		}

		if (Input.GetKeyDown ("f")) {
		
			Debug.Log (rb.velocity.z);

		}

	}

//	If type is 0, its up; 1 right; 2 down; 3 left;

	void Move (int type) {


		if (type == 0) {

			jumpOrderedTime = Time.time;
			DeactivateRoll ();

		}

		if (type == 1) {
		
			// The target is counted from the lane already reached, not from pathAim, so two quick
			// swipes mid-move still shift only one lane; lanes stay within 0 to 2.
			if (path < 2) {

				pathAim = path + 1;

			}



		}

		if (type == 2) {

			//Nur wenn nicht gerade geklettert wird, kann auch runtergefallen werden
			if (anim.GetBool ("climbing") == false) {
			
				fastFall = true;
			}


						
		}

		if (type == 3) {
		
			if ( path > 0 ) {

				pathAim = path - 1;

			}
			
		}
		
	}

	void SetSpeed (int speed) {
	
		// Only the forward axis changes; sideways and vertical velocity are kept.
		rb.velocity = new Vector3 (rb.velocity.x, rb.velocity.y, speed);

	}

	void CheckIfClimbUpShouldBeDone () {

		if (climbing == true) {
			// Gravity is off while climbing, so the body rises at a steady 1.5 units per second.
			rb.useGravity = false;
			rb.velocity = new Vector3 (rb.velocity.x, 1.5f, rb.velocity.z);
		}

		else {

			rb.useGravity = true;

		}

		if (rb.velocity.z > 0.1f) {

			climbingOrdered = false;
			anim.SetBool("idle", false);

		}

		//If climbing is active; it will be checked, if climbing should be completed
		if (climbing == true) {

			if (rb.velocity.z > 0.1f) {

				// The climb ends once forward speed returns and the body has passed 0.1 beyond the
				// z where the climb began.
				if (rb.position.z - climbingStartZ > 0.1f) {

					climbing = false;
					anim.SetBool("climbing", false);

					Debug.Log("Climbing done!");

				}

			}

		}

		else { //no climb up is ordered yet

			// A stall with nothing at 0.65 height ahead orders a climb. A stall blocked at that
			// height starts the climb if one was ordered before, and otherwise ends the game.
			if (rb.velocity.z < 0.1f) {
				
				//Climbing could happen
				if (CheckClimbUpPossibility () == true) {
					
					climbingOrdered = true;
					anim.SetBool("idle", true);

					Debug.Log("Climbing ordered!");

				}
				
				else {
					
					if (climbingOrdered == true && CheckClimbUpPossibility () == false) {

						Debug.Log("Climbing!");
						game.GetComponent <GameManager> ().SetBackToMinimumSpeed ();
						climbing = true;
						climbingStartZ = rb.position.z;
						anim.SetBool("climbing", true);
	
					}
					
					else {

						Debug.Log("Climbing failed!");
						cam.GetComponent <CameraScript> ().Shake();
						game.GetComponent <GameManager> ().GameOver ();

					}
					
				}

			}

		}

	}

	void JumpFixedUpdate () {

		// Example: jump ordered at 10.0 s in the air; landing at 10.3 s jumps, landing at 10.6 s
		// does not. Resetting the time makes each order jump once.
		if (jumpOrderedTime + 0.5f > Time.time && m_IsGrounded == true) {
		
			rb.velocity = new Vector3 (rb.velocity.x, 8f, rb.velocity.z);
			anim.SetBool("jump", true);
			jumpOrderedTime = 0f;
		}


	}

	// Return true if it is possible 
	bool CheckClimbUpPossibility () {
		
		RaycastHit hitClimb;
		
		// Casts forward 0.3 units from 0.65 above the pivot; a hit means the way is blocked at
		// that height.
		if (Physics.Raycast(transform.position + (Vector3.up * 0.65f), Vector3.forward, out hitClimb, 0.3f)) {
			return false;
		}
		
		return true;
		
	}

	void CheckGroundStatus(){

		RaycastHit hitInfo;
		
		// Starting 0.1 above the pivot with length 0.2, the ray counts ground up to 0.1 below the
		// pivot.
		if (Physics.Raycast(transform.position + (Vector3.up * 0.1f), Vector3.down, out hitInfo, m_GroundCheckDistance)) {
			
			m_GroundNormal = hitInfo.normal;
			m_IsGrounded = true;

			//Deactivates Jump-Animation, because gravitation is finished
			anim.SetBool("jump", false);

		}
		else {

			m_IsGrounded = false;
			m_GroundNormal = Vector3.up;
		}

	}

	
}
