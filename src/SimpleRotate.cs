using UnityEngine;

public class SimpleRotate : MonoBehaviour {

    /// <summary>
    /// Spin around the local Y axis; a negative value spins the other way.
    /// </summary>
    public float DegPerSec = 90;

	// Update is called once per frame
	void Update () {
        // rotate
        gameObject.transform.Rotate(new Vector3(0, DegPerSec * Time.deltaTime, 0));
	}
}
