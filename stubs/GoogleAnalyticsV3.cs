// Stand-in for the GoogleAnalyticsV3 plug-in: it sends nothing anywhere; each call writes one
// Debug.Log line.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour {

	public void StartSession () {
		Debug.Log ("Analytics: session started");
	}

	public void LogScreen (string title) {
		Debug.Log ("Analytics: screen " + title);
	}
}
