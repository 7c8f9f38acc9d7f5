using UnityEngine;

/// <summary>
/// Code in the global namespace that names Camera gets this class, not UnityEngine.Camera.
/// </summary>
public class Camera : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
