/*
 * Picks one of three textures at random whenever something enters this object's trigger, and
 * writes it to the assigned material, so every renderer using that material changes.
 */
using UnityEngine;
public class ColorChanger : MonoBehaviour {
	public Texture2D white;
	public Texture2D black;
	public Texture2D red;
	public Material mat;

	// Use this for initialization
	void Start () {
	
	}

	void OnTriggerEnter(){

		// Range 0 to 2; each texture has a one-in-three chance.
		int zufall =  UnityEngine.Random.Range ( 0, 3 );

		if (zufall == 0) {

			mat.SetTexture("_MainTex", white);

		}
		else if (zufall == 1) {

			mat.SetTexture("_MainTex", red);

		}
		else {

			mat.SetTexture("_MainTex", black);

		}

		Debug.Log ("Color changed!");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
