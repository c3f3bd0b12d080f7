/*
 * Merges incoming laser beams into one output beam along the crystal's forward axis. Beams
 * reported through BeamArrived are recorded as inputs and are dropped again when they disable.
 * Each change rebuilds the output, whose power is the sum of the input powers.
 */
using System.Collections.Generic;
using static LevelController;
using UnityEngine;

[RequireComponent( typeof( Collider ) )]
public class ConvergenceCrystal : LaserManipulator, ILevelEntity
{
	LaserBeam m_OutputBeam = null;
	List<LaserBeam> m_InputBeams = new List<LaserBeam>();

	
	public override Vector3 GetFacingDirection( Vector3 direction )
	{
		// A zero direction makes LaserBeam.Shoot end the incoming chain here instead of reflecting
		// it, so the output comes only from ForceShoot.
		return Vector3.zero;
	}

	public override int GetOutputPowerLevel( LaserBeam inputLaser )
	{
		int totalPowerLevel = 0;
		foreach( LaserBeam l in m_InputBeams )
		{
			totalPowerLevel += l.PowerLevel;
		}
		return totalPowerLevel;
	}

	void BeamArrived( LaserBeam laserBeam )
	{
		if( m_InputBeams.Contains( laserBeam ) == false && laserBeam != m_OutputBeam )
		{
			float dot = Vector3.Dot( laserBeam.Direction, transform.forward );
			// Beams heading nearly against forward are refused: a dot of -1 fails, while a
			// perpendicular beam with a dot of 0 passes.
			if( dot > -0.6f )
			{
				laserBeam.m_OnDisable += OnLaserDisabled;

				m_InputBeams.Add( laserBeam );

				ForceShoot();
			}
		}
	}

	void OnLaserDisabled( LaserBeam laserBeam )
	{
		if( m_InputBeams.Contains( laserBeam ) )
		{
			laserBeam.m_OnDisable -= OnLaserDisabled;

			m_InputBeams.Remove( laserBeam );

			ForceShoot();
		}
	}

	void ForceShoot()
	{
		// Rebuild path
		LaserBeam[] inputBeamArray = m_InputBeams.ToArray();
		if( m_OutputBeam != null )
		{
			m_OutputBeam = null;
			foreach( LaserBeam l in inputBeamArray )
			{
				l.OwnerLaserSource.ResetFromOneBeam( l, true );
			}
		}

		if( inputBeamArray.Length > 0 )
		{
			NavigationCube.Face thisFace = NavigationCube.GetCubeFaceOwningEntity( gameObject );

			if( thisFace.IsValid )
			{
				// Example: inputs of power 1 and 2 yield an output of power 3. forceShoot makes
				// the output start growing at once.
				m_OutputBeam = inputBeamArray[ 0 ].ShootNextBeam( thisFace.Cube, transform.forward, this, true );
			}
		}
	}


	#region ILevelEntity implementation

	public StateData SaveStateData( bool isFirstSaveSinceSectionChange )
	{
		return null;
	}

	public void LoadStateData( StateData stateData, bool isCurrentSection )
	{
		m_InputBeams.Clear();
		m_OutputBeam = null;
	}

	#endregion
}
