using UnityEngine;

public class Torch : MonoBehaviour {

    private Light l;

    // Start is called before the first frame update
    void Start() {
        l = transform.GetComponent<Light>();
    }

    // Update is called once per frame
    void Update() {
        // Intensity stays between 2.5 and 3.0. Unscaled time keeps the flicker running while the
        // game is paused.
        l.intensity = 2.75f + 0.25f * Mathf.Sin(10 * Time.unscaledTime);  
    }
}
