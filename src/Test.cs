using UnityEngine;

public class Test : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update(){
        // Set every frame, so collisions and gravity never change the velocity: always 2 units per
        // second along z.
        GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 2);
    }
}
