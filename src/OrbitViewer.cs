/*
 * Circles this object around a target point, the target's position plus Offset, turning Speed
 * degrees per second about the world up axis and keeping it looked at.
 */
using UnityEngine;

public class OrbitViewer : MonoBehaviour {
	
	public Transform Target;
    public bool OrbitEnabled = false;
    public Vector3 Offset = Vector3.up;
	public float distance = 3.0f;
	public float Speed = 20.0f;
	private Vector3 TargetPos = Vector3.zero;


    public void SetTransform(Transform t)
    {
        this.OrbitEnabled = true;

        // A TargetPos of zero counts as not yet set, so the same target is skipped only once a
        // position is stored; Update retries while it stays zero.
        if( t == this.Target && (t == null || this.TargetPos != Vector3.zero))
            return;

        this.Target = t;
        if (t == null)
        {
            this.TargetPos = Vector3.zero;
            return;
        }
        this.TargetPos = t.position + this.Offset;

		// Places the object distance units along positive z from the target point.
		gameObject.transform.position = TargetPos - new Vector3(0,0,-distance);
    }

	
	// Update is called once per frame
	void Update () {

        if (this.OrbitEnabled)
        {
            if (this.TargetPos == Vector3.zero)
            {
                this.SetTransform(this.Target);
            }


            gameObject.transform.RotateAround(TargetPos, Vector3.up, Speed * Time.deltaTime);

            // maintain the looking at direction.
            gameObject.transform.LookAt(TargetPos);
        }
	}
}
