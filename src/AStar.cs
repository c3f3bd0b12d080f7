/*
 * Finds routes between navigation cube faces with an A* search and returns either the whole path
 * or only its next step. GetPathToDestination expands the cheapest open face and asks GetNeighbors
 * for faces reachable through usable links. It scores each face with the travelled distance plus
 * HeuristicCostEstimate, and when goal is taken it hands its parent map to ReconstructPath. All
 * search state lives in locals of a single call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AStar
{
	#region Public methods

	/// <summary>
	/// Returns the first face after start, or a default Face when there is no path or start equals
	/// goal, because the path then holds no steps.
	/// </summary>
	public static NavigationCube.Face GetNextTileToDestination( 
		NavigationCube.Face start, NavigationCube.Face goal, 
		bool canDoBigJump = false, 
		IEnumerable< GameObject > blockingEntitiesToIgnore = null )
	{
		List< NavigationCube.Face > path = GetPathToDestination( 
			start, goal, 
			canDoBigJump, 
			blockingEntitiesToIgnore );
		if( path != null && path.Count > 0 )
		{
			return path[0];
		}
		return new NavigationCube.Face();
	}

	public static List< NavigationCube.Face > GetPathToDestination( 
		NavigationCube.Face start, NavigationCube.Face goal, 
		bool canDoBigJump = false, 
		IEnumerable< GameObject > blockingEntitiesToIgnore = null )
	{
		List< NavigationCube.Face > closedList = new List< NavigationCube.Face >();
		// New faces are inserted in fScore order, so index 0 is taken as the face to expand next.
		List< NavigationCube.Face > openList = new List< NavigationCube.Face >();
		
		openList.Add( start );
		
		Dictionary< NavigationCube.Face, NavigationCube.Face > cameFrom = 
			new Dictionary< NavigationCube.Face, NavigationCube.Face >();
		
		Dictionary< NavigationCube.Face, float > gScore = 
			new Dictionary< NavigationCube.Face, float >();
		gScore[start] = 0;
		
		Dictionary< NavigationCube.Face, float > fScore = 
			new Dictionary< NavigationCube.Face, float >();
		fScore[start] = HeuristicCostEstimate( start, goal );

		while( openList.Count > 0 )
		{
			NavigationCube.Face current = openList[0];
			if( current.Equals( goal ) ) 
			{
				return ReconstructPath( cameFrom, current );
			}

			openList.Remove( current );
			closedList.Add( current );

			Vector3 currentCubePosition = current.Cube.transform.position;
			float currentDistance = gScore[current];

			foreach( NavigationCube.Face neighbor in GetNeighbors( current, canDoBigJump, blockingEntitiesToIgnore ) ) 
			{
				if( closedList.Contains( neighbor ) ) 
				{
					continue;
				}

				// Step cost is the straight-line distance between cube centres, e.g. neighbours at
				// (0,0,0) and (1,1,0) cost about 1.41.
				float tentativeDistance = currentDistance 
					+ Vector3.Distance( currentCubePosition, neighbor.Cube.transform.position );
				float tentativeFScore = tentativeDistance + HeuristicCostEstimate( neighbor, goal );
				if( !openList.Contains( neighbor ) ) 
				{
					// Inserts before the first entry whose fScore is at least the new one, so on a
					// tie the new face goes ahead; with no such entry it goes to the end.
					int index = openList.FindIndex( (NavigationCube.Face arg) => 
					{
						return fScore[arg] >= tentativeFScore;
					} );
					
					if( index >= 0 )
					{
						openList.Insert( index, neighbor );
					}
					else
					{
						openList.Add( neighbor );
					}
				}
				else if( tentativeDistance >= gScore[neighbor] ) 
				{
					// A face already open keeps its parent and scores unless this route is
					// strictly shorter.
					continue;
				}

				cameFrom[neighbor] = current;
				gScore[neighbor] = tentativeDistance;
				fScore[neighbor] = tentativeFScore;
			}
		}

		// Null means the open list emptied without reaching goal.
		return null;
	}
	#endregion

	#region Private methods
	
	/// <summary>
	/// Uses the big-jump search mask only when allowed, then drops NONE links and, unless allowed,
	/// BIG_JUMP links before mapping each link to its destination face.
	/// </summary>
	private static IEnumerable< NavigationCube.Face > GetNeighbors( NavigationCube.Face current, 
		bool canDoBigJump = false, 
		IEnumerable< GameObject > blockingEntitiesToIgnore = null )
	{
		return current.GetPathLinks( canDoBigJump ? NavigationCube.PathLinksSearchMask.BIG_JUMP : NavigationCube.PathLinksSearchMask.NONE, blockingEntitiesToIgnore )
			.Where( (arg) => 
			{ 
				return ( arg.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE && ( canDoBigJump || arg.LinkTypeValue != NavigationCube.PathLink.LinkType.BIG_JUMP ) ); 
			} )
			.Select( ( arg ) => 
			{ 
				return arg.DestinationFace; 
			} );
	}

	private static float HeuristicCostEstimate( NavigationCube.Face start, NavigationCube.Face goal )
	{
		Vector3 startPosition = start.Cube.transform.position;
		Vector3 goalPosition = goal.Cube.transform.position;
		// Manhattan distance between cube centres, e.g. (0,0,0) to (1,1,0) gives 2.
		return Mathf.Abs( startPosition.x - goalPosition.x ) 
			+ Mathf.Abs( startPosition.y - goalPosition.y ) 
			+ Mathf.Abs( startPosition.z - goalPosition.z );
	}

	/// <summary>
	/// Walks parents back until a face has none (the start), e.g. {B:A, C:B} from C gives C,B,A,
	/// reversed to A,B,C; removing the start leaves B,C.
	/// </summary>
	private static List< NavigationCube.Face > ReconstructPath( Dictionary< NavigationCube.Face, NavigationCube.Face > cameFrom, NavigationCube.Face current )
	{
		List< NavigationCube.Face > totalPath = new List< NavigationCube.Face >();
		
		totalPath.Add( current );
		
		while( cameFrom.ContainsKey( current ) ) 
		{
			current = cameFrom[current];
			totalPath.Add( current );
		}
		
		totalPath.Reverse();
		totalPath.RemoveAt( 0 );
		return totalPath;
	}
	
	#endregion
}
