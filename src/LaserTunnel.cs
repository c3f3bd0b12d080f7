/*
 * Lets a beam continue unchanged unless it runs parallel or antiparallel to the tunnel's facing
 * axis, which returns the zero vector.
 */
using UnityEngine;

public class LaserTunnel : LaserManipulator
{
	RotatableEntity RotatableEntityComponent
	{
		get
		{
			return GetComponent<RotatableEntity>();
		}
	}

	public override Vector3 GetFacingDirection(Vector3 direction)
	{
		Vector3 reflectNormal = transform.forward;
		if(RotatableEntityComponent != null)
		{
			// Uses the rotation's target angle, so a tunnel mid-rotation counts as already facing
			// its final direction.
			reflectNormal = Quaternion.Euler(0, RotatableEntityComponent.AbsoluteTargetAngle, 0) * Vector3.forward;
		}
		float dot = Vector3.Dot(direction, reflectNormal);
		if(Mathf.RoundToInt(dot * dot) == 1)
		{
			// Case: Reflect statically, we return the empty vector
			return Vector3.zero;
		}
		return direction;
	}
}
