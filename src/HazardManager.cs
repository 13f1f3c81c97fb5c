/*
 * Adds HazardBehavior to each active object tagged Hazard during Awake.
 */
using UnityEngine;

public class HazardManager : MonoBehaviour {

	void Awake () {
		GameObject[] allHazards = GameObject.FindGameObjectsWithTag("Hazard");
		foreach(GameObject h in allHazards) {
			h.AddComponent<HazardBehavior>();
		}
	}
	

}
