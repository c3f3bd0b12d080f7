/*
 * Records the grid cells each beam's path crosses; LaserBeam.Shoot fills it, and it is queried to
 * find the beams crossing a changed cell. Positions match within 0.001 units, so float drift
 * neither duplicates nor misses a cell.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaserManager : Singleton<LaserManager>
{
	protected Dictionary<LaserBeam, List<Vector3>> m_LaserPathDict = new Dictionary<LaserBeam, List<Vector3>>();

	public void Reinit()
	{
		m_LaserPathDict.Clear();
	}

	public void AddLaserPathPosition( LaserBeam laserBeam, Vector3 gridPos )
	{
		AddLaserBeam( laserBeam );

		// A cell already near an existing entry is not added again.
		foreach( var p in m_LaserPathDict[ laserBeam ] )
		{
			if( NearlyEqual( p, gridPos ) )
			{
				return;
			}
		}
		m_LaserPathDict[ laserBeam ].Add( gridPos );
	}

	public void RemoveLaserPathPosition( LaserBeam laserBeam, Vector3 gridPos )
	{
		if( m_LaserPathDict.ContainsKey( laserBeam ) == false )
		{
			return;
		}

		foreach( var p in m_LaserPathDict[ laserBeam ] )
		{
			if( NearlyEqual( p, gridPos ) )
			{
				// Removing inside the foreach works only because the loop breaks right after.
				m_LaserPathDict[ laserBeam ].Remove( p );
				if( m_LaserPathDict[ laserBeam ].Count == 0 )
				{
					// A beam left with no cells is dropped from the registry.
					RemoveLaserBeam( laserBeam );
				}
				break;
			}
		}
	}

	protected void AddLaserBeam( LaserBeam laserBeam )
	{
		if( m_LaserPathDict.ContainsKey( laserBeam ) == false )
		{
			m_LaserPathDict.Add( laserBeam, new List<Vector3>() );
		}
	}

	public void RemoveLaserBeam( LaserBeam laserBeam )
	{
		m_LaserPathDict.Remove( laserBeam );
	}

	public List<LaserBeam> GetLaserBeamListAtPosition( Vector3 gridPos )
	{
		List<LaserBeam> l = new List<LaserBeam>();
		foreach( var e in m_LaserPathDict )
		{
			foreach( var p in e.Value )
			{
				if( NearlyEqual( p, gridPos ) )
				{
					l.Add( e.Key );
					// The break keeps each beam listed at most once.
					break;
				}
			}
		}

		return l;
	}

	static bool NearlyEqual( Vector3 one, Vector3 another )
	{
		return Vector3.Distance( one, another ) < 0.001f;
	}
}
