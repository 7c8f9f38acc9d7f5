using UnityEngine;

public class Trap : MonoBehaviour {
    GameObject game;

    // Start is called before the first frame update
    void Start() {
        game = transform.Find("/GameManager").gameObject; //We find the "GameManager" object by its name anywhere in the scene  
    }

    // Update is called once per frame
    void Update() {

    }

    /// <summary>
    /// Takes no collider, so any object entering the trigger ends the run. Both lookups use
    /// absolute scene paths and fail if those objects are renamed.
    /// </summary>
    void OnTriggerEnter() {
        transform.Find("/CameraGame/C").gameObject.GetComponent<CameraScript>().Shake(); //We call the camera object method

        //GameManager object calls its own method to stop the game
        Debug.Log("Trap!");
        game.GetComponent<GameManager>().GameOver();
    }
}
