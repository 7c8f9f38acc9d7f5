using UnityEngine;

public class Orbit : MonoBehaviour
{
	public float degreesPerSecond = 10.0f;

	// Update is called once per frame
	void Update ()
	{
		// Scaling by deltaTime keeps the turn in degrees per second at any frame rate.
		transform.RotateAround (Vector3.zero, Vector3.up, degreesPerSecond * Time.deltaTime);
	}
}
