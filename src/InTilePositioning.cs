/*
 * Computes where the player or companion should stand on the navigation cube this component sits
 * on, and spreads the two apart when they share a face. Public entry points work out the arrival
 * face and a horizontal direction for each situation: section start, plain move, wind push,
 * teleport or step aside. They then call the private five-argument GetMoveArrivalPosition, which
 * starts from the cube centre plus the face offset and shifts sideways relative to the camera.
 * Vine bridges offset along the walking direction instead, and hovering uses fixed offsets above
 * the cube.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent( typeof( NavigationCube ) )]
public class InTilePositioning : MonoBehaviour
{
	#region Private methods

	private static bool IsEntityPlayer( GameObject entity )
	{
		return entity.CompareTag( "Player" );
	}

	private static bool IsEntityCompanion( GameObject entity )
	{
		return entity.CompareTag( "Companion" );
	}

	private static NavigationCube.Direction GetEntityFaceID( GameObject entity )
	{
		return NavigationCube.GetCubeFaceOwningEntity( entity ).FaceID;
	}

	/// <summary>
	/// Looks on this cube, on the face the entity occupies, for the first active object that
	/// carries the counterpart's component (CompanionEntity for the player, PlayerEntity
	/// otherwise).
	/// </summary>
	private GameObject GetOtherEntityOnCubeFace( GameObject entity )
	{
		bool isEntityPlayer = IsEntityPlayer( entity );

		NavigationCube.Direction faceId = GetEntityFaceID( entity );
		return GetComponent< NavigationCube >().GetEntitiesByFace( faceId ).FirstOrDefault( 
			(arg) => 
			{ 
				return ( arg.activeSelf && ( isEntityPlayer ? arg.GetComponent< CompanionEntity >() != null : arg.GetComponent< PlayerEntity >() != null ) );
			} );
	}

	public bool IsOtherEntityBlockingTheWay( GameObject entity, Vector3 direction )
	{
		GameObject other = GetOtherEntityOnCubeFace( entity );
		if( other != null )
		{
			// Blocking means the other entity lies within about 26 degrees of direction (cosine
			// above 0.9); if both share one spot, the normalized offset is zero and the result is
			// false.
			float result = Vector3.Dot( ( other.transform.position - entity.transform.position ).normalized, direction.normalized );
			return result > 0.9f;
		}
		return false;
	}
		
	#endregion
	#region Public methods
	
	/// <summary>
	/// On side faces the entity faces back toward the cube along the face normal; on other faces it
	/// keeps this object's forward. The camera comes from the section's start anchor, or the main
	/// camera when there is none.
	/// </summary>
	public Vector3 GetStartSectionPosition( GameObject entity, out Quaternion startingOrientation )
	{
		Vector3 normalVector = transform.forward;
		startingOrientation = Quaternion.LookRotation( transform.forward, Vector3.up );

		NavigationCube.Face entityFace = NavigationCube.GetCubeFaceOwningEntity( entity );
		NavigationCube.Direction faceId = entityFace.FaceID;
		if( faceId == NavigationCube.Direction.EAST 
			|| faceId == NavigationCube.Direction.WEST
			|| faceId == NavigationCube.Direction.SOUTH 
			|| faceId == NavigationCube.Direction.NORTH )
		{
			normalVector = NavigationCube.FACE_DIRECTIONS[faceId];
			startingOrientation = Quaternion.LookRotation( -normalVector, Vector3.up );
		}

		Component companionOrPlayer = IsEntityPlayer( entity ) ? CompanionEntity.OptionnalInstance : ( Component )PlayerController.OptionnalInstance;
		GameObject otherEntity = ( companionOrPlayer != null ) ? companionOrPlayer.gameObject : null;
		SectionCameraAnchor anchor = SectionCameraAnchor.GetStartCamAnchorOfSection( GetComponentInParent< Section >() );
		Transform cameraTransform = ( anchor != null ) ? anchor.CameraAnchor : Camera.main.transform;

		return GetMoveArrivalPosition( entityFace, entity, normalVector, otherEntity, cameraTransform );
	}

	/// <summary>
	/// Snaps to the horizontal axis with the largest dot product, e.g. (0.3,0,-0.8) scores 0.8 on
	/// back and 0.3 on right, giving back; on ties the earlier list entry wins, so a zero vector
	/// gives forward.
	/// </summary>
	private Vector3 GetClosestFlatDirectionFrom( Vector3 direction )
	{
		return new List< Vector3 >() { Vector3.forward, Vector3.right, -Vector3.forward, -Vector3.right }
			.OrderByDescending( ( arg ) => 
			{ 
				return Vector3.Dot( arg, direction ); 
			} ).First();
	}
	
	public Vector3 GetMoveArrivalPosition( GameObject entity )
	{
		Vector3 normalVector = Vector3.zero;

		NavigationCube.Face entityFace = NavigationCube.GetCubeFaceOwningEntity( entity );
		NavigationCube.Direction faceId = entityFace.FaceID;
		// The top and stairs anchors have no usable face normal, so the entity-to-cube-centre
		// direction is snapped to an axis instead.
		if( faceId == NavigationCube.Direction.UP || faceId == NavigationCube.Direction.STAIRS_ANCHOR )
		{
			normalVector = GetClosestFlatDirectionFrom( transform.position - entity.transform.position );
		}
		else
		{
			normalVector = NavigationCube.FACE_DIRECTIONS[faceId];
		}
		return GetMoveArrivalPosition( entity, normalVector, entityFace );
	}

	public Vector3 GetMoveArrivalPosition( GameObject entity, Vector3 arrivalDirection, NavigationCube.Face arrivalFace = new NavigationCube.Face() )
	{
		if( !arrivalFace.IsValid )
		{
			arrivalFace = NavigationCube.GetCubeFaceOwningEntity( entity );	
		}
		NavigationCube.Direction faceId = arrivalFace.FaceID;

		GameObject otherEntityOnCubeFace = GetOtherEntityOnCubeFace( entity );
		if( arrivalFace.IsValid 
			&& faceId == NavigationCube.Direction.UP 
			&& arrivalFace.GetMaterial() == NavigationCube.MaterialType.VINE
			&& arrivalFace.Cube.GetComponentInParent< VinesBridge >() != null )
		{
			return GetMoveArrivalPositionOnVineBridge( arrivalFace, entity, arrivalDirection, otherEntityOnCubeFace );
		}

		return GetMoveArrivalPosition( arrivalFace, entity, arrivalDirection, otherEntityOnCubeFace, Camera.main.transform );
	}

	private Vector3 GetMoveArrivalPosition( NavigationCube.Face arrivalFace, GameObject entity, Vector3 normalVector, GameObject otherEntityOnCubeFace, Transform cameraTransform )
	{
		Vector3 cubePosition = transform.position;
		Vector3 arrivalPosition = cubePosition + NavigationCube.FACE_DIRECTIONS[arrivalFace.FaceID];

		// When the entity is alone, it goes to the face position, pushed 0.6 along the normal if a
		// pickup-mode usable object shares its face.
		if( otherEntityOnCubeFace == null )
		{
			// is on a button ?
			IEnumerable< GameObject > entities = NavigationCube.GetCubeFaceOwningEntity( entity ).GetEntities();
			UsableEntity useable = entities.Select(
				(arg) => 
				{ 
					return arg.GetComponentInParent< UsableEntity >(); 
				} ).FirstOrDefault( (UsableEntity arg) => 
				{ 
					return ( arg != null ); 
				} );

			// move a little forward if still button to avoid interference

			if( useable != null && useable.Mode == UsableEntity.UseableMode.PICKUP )
			{
				arrivalPosition += normalVector * 0.6f;
			}

			return arrivalPosition;
		}

		// The horizontal axis perpendicular to the normal is pointed at the camera's side, e.g.
		// normal forward gives axis (1,0,0), and a camera at the cube plus (-5,3,-5) gives
		// (-1,0,0). A camera straight ahead gives a zero vector and no shift.
		Vector3 moveTangent = Vector3.Cross( Vector3.up, normalVector );
		Vector3 cameraToCubeCenter = ( cameraTransform.position - cubePosition );
		moveTangent = Vector3.Project( cameraToCubeCenter, moveTangent ).normalized;

		// The player takes the side away from the camera and the companion the near side; on side
		// faces the companion also moves outward, so its shift is longer than offsetLength.
		if( IsEntityPlayer( entity ) )
		{
			moveTangent = -moveTangent;
		}
		else if( arrivalFace.FaceID != NavigationCube.Direction.UP && arrivalFace.FaceID != NavigationCube.Direction.STAIRS_ANCHOR && IsEntityCompanion( entity ) )
		{
			moveTangent += normalVector;
		}

		float offsetLength = ( arrivalFace.GetReachability() == NavigationCube.ReachabilityType.JUMP ) ? 0.3f : 0.5f;
		arrivalPosition += moveTangent * offsetLength;

		return arrivalPosition;
	}

	/// <summary>
	/// Separates the two entities along the walking direction rather than across it, each half a
	/// unit ahead or behind.
	/// </summary>
	private Vector3 GetMoveArrivalPositionOnVineBridge( NavigationCube.Face arrivalFace, GameObject entity, Vector3 normalVector, GameObject otherEntityOnCubeFace )
	{
		Vector3 cubePosition = transform.position;
		Vector3 arrivalPosition = cubePosition + NavigationCube.FACE_DIRECTIONS[arrivalFace.FaceID];

		if( otherEntityOnCubeFace == null )
		{
			return arrivalPosition;
		}

		Vector3 aheadOffset = normalVector * 0.5f;
		Vector3 behindOffset = normalVector * -0.5f;

		if( IsEntityPlayer( entity ) )
		{
			// The player goes ahead if the other is behind it, otherwise behind; the companion
			// applies the reverse test forward, so the two end up on opposite sides.
			arrivalPosition += IsOtherEntityBlockingTheWay( entity, -normalVector ) ? aheadOffset : behindOffset;
		}
		else
		{
			arrivalPosition += IsOtherEntityBlockingTheWay( entity, normalVector ) ? behindOffset : aheadOffset;
		}
		return arrivalPosition;
	}
	
	public Vector3 GetMoveArrivalPositionInWind( GameObject entity, Vector3 againstWindDirection, bool IsFallingOnTileAfterWindPushed )
	{
		CompanionEntity companion = CompanionEntity.OptionnalInstance;
		PlayerController player = PlayerController.OptionnalInstance;

		GameObject otherEntity = IsEntityPlayer( entity ) ? ( companion != null ? companion.gameObject : null ) : ( player != null ? player.gameObject : null );
		// A companion that is not following is ignored as an obstacle, whichever entity is moving.
		if( companion != null && !companion.IsFollowing() )
		{
			otherEntity = null;
		}

		NavigationCube.Face arrivalFace = NavigationCube.GetCubeFaceOwningEntity( entity );
		Vector3 arrivalPosition = GetMoveArrivalPosition( 
			arrivalFace, 
			entity, 
			-againstWindDirection, 
			otherEntity, 
			Camera.main.transform );

		// Unless the entity is falling onto the tile, the point moves a full againstWindDirection
		// further.
		if( !IsFallingOnTileAfterWindPushed )
		{
			arrivalPosition += againstWindDirection;
		}
		
		return arrivalPosition;
	}

	/// <summary>
	/// Returns one unit above the cube centre, 0.75 along hoveringDirection for the start point and
	/// 0.75 against it for the stop point.
	/// </summary>
	public Vector3 GetStartStopPositionForHovering( bool isStartPosition, Vector3 hoveringDirection )
	{
		Vector3 arrivalPosition = transform.position + Vector3.up;
		if( isStartPosition )
		{
			arrivalPosition += hoveringDirection * 0.75f;
		}
		else
		{
			arrivalPosition -= hoveringDirection * 0.75f;
		}
		return arrivalPosition;
	}
	
	/// <summary>
	/// Both spots share one snapped direction, and each treats the other entity as occupant, so
	/// they land on opposite sides; actionDirection is the unit vector from entity's spot to the
	/// counterpart's spot.
	/// </summary>
	public Vector3 GetTeleportPosition( GameObject entity, Vector3 companionPositionBeforeTeleport, out Vector3 actionDirection )
	{
		GameObject otherEntity = null;
		GameObject playerEntity = null;
		GameObject entityForMove = null;

		if( IsEntityPlayer( entity ) )
		{
			playerEntity = entity;
			otherEntity = GameObject.FindGameObjectWithTag( "Companion" );
			entityForMove = otherEntity;
		}
		else
		{
			otherEntity = entity;
			playerEntity = GameObject.FindGameObjectWithTag( "Player" );
			entityForMove = playerEntity;
		}

		NavigationCube.Face playerPositionFace = NavigationCube.GetCubeFaceOwningEntity( playerEntity );
		Vector3 direction = Vector3.forward;
		// On a stairs anchor, the heading comes from the first stairs link, with both entities
		// ignored as blockers; elsewhere it runs from the companion's earlier position to the
		// player's cube.
		if( playerPositionFace.FaceID == NavigationCube.Direction.STAIRS_ANCHOR )
		{
			IEnumerable< NavigationCube.PathLink > pathLinks = playerPositionFace.GetPathLinks( NavigationCube.PathLinksSearchMask.NONE, new List< GameObject >() { entity, entityForMove } );
			NavigationCube.PathLink stairsLink = pathLinks.First( ( arg ) => 
			{ 
				return arg.LinkTypeValue == NavigationCube.PathLink.LinkType.WALK_UP_STAIRS || arg.LinkTypeValue == NavigationCube.PathLink.LinkType.WALK_DOWN_STAIRS; 
			} );

			if( stairsLink.DestinationFace.IsValid )
			{
				direction = stairsLink.DestinationFace.Cube.transform.position - playerPositionFace.Cube.transform.position;
			}
		}
		else
		{
			direction = playerPositionFace.Cube.transform.position - companionPositionBeforeTeleport;
		}
		direction.y = 0;
		direction = GetClosestFlatDirectionFrom( direction );

		Vector3 entityArrivalPos = GetMoveArrivalPosition( playerPositionFace, entity, direction, entityForMove, Camera.main.transform );
		Vector3 playerArrivalPos = GetMoveArrivalPosition( playerPositionFace, entityForMove, direction, entity, Camera.main.transform );
		actionDirection = ( playerArrivalPos - entityArrivalPos ).normalized;
		return entityArrivalPos;
	}

	/// <summary>
	/// Snaps the entity's forward to an axis and pulls the arrival point half a unit back along it.
	/// </summary>
	public Vector3 GetStepAsidePosition( GameObject entity )
	{
		Vector3 normalVector = GetClosestFlatDirectionFrom( entity.transform.forward );
		Vector3 position = GetMoveArrivalPosition( entity, normalVector );
		position -= normalVector * 0.5f;
		return position;
	}
	
	#endregion
}
