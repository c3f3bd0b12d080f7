using UnityEngine;

public class example : MonoBehaviour {

	// Use this for initialization
	void Awake () {
	
		// Reading .material makes a per-renderer copy, so only this object turns red.
		GetComponent<Renderer>().material.color = Color.red;
	}
}
