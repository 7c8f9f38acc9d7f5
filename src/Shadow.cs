using UnityEngine;

public class Shadow : MonoBehaviour {
    private GameObject ego;

    // Start is called before the first frame update
    private void Start() {
        ego = transform.Find("/Ego").gameObject; //We find the "ego" object by its name anywhere in the scene
    }

    // Update is called once per frame
    private void Update() {
        RaycastHit hit; //The Raycast will store here the point it collides

        //We drop an Raycast from the player object downwards until it hits some terrain/dungeon...
        Physics.Raycast(ego.transform.position + Vector3.up * 0.1f, Vector3.down, out hit, 10);

        //We move the shadow to the height of where the raycast hit, and also moving it to just above to avoid the 
        //shadow being below this very terrain/etc. since two objects cannot share the same positions
        transform.position = new Vector3(ego.transform.position.x, hit.point.y + 0.1f, ego.transform.position.z);

        //If it is night time, the shadow would no longer appear
        if(transform.Find("/GameManager").gameObject.GetComponent<GameManager>().day < 0.7f){
            transform.position = new Vector3(transform.position.x, transform.position.y + 20f, transform.position.z);
        }
    }
}
