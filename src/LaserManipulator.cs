/*
 * Base for objects that redirect beams. Subclasses choose the outgoing direction, power passes
 * through unchanged by default, and beams leaving a manipulator pause while its LaserPathMonitor
 * reports IsChanging.
 */
using UnityEngine;

[RequireComponent( typeof( Collider ) )]
[RequireComponent( typeof( LaserPathMonitor ) )]
public abstract class LaserManipulator : MonoBehaviour
{
	protected LaserPathMonitor LaserPathMonitorComponent
	{
		get { return GetComponent<LaserPathMonitor>(); }
	}

	public virtual bool CanReflect
	{
		get { return LaserPathMonitorComponent.IsChanging == false; }
	}

	virtual public int GetOutputPowerLevel( LaserBeam inputLaser )
	{
		return inputLaser.PowerLevel;
	}

	abstract public Vector3 GetFacingDirection( Vector3 direction );
}
