/*
 * Moves entities between navigation cube faces and searches along grid lines. WalkToFace is a
 * coroutine that first waits for a moving block at the destination and for moving cubes under
 * either face. It then steps the entity toward the destination tile each frame while turning it,
 * and ends through StopMove, which sets the final facing and calls onComplete.
 * GetEntityInLineOfSight walks cube by cube along one axis and returns the first matching entity
 * on a cube's top face, unless a wall or blocking entity stops the search first.
 */
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class EntityHelper
{
    [NotNull]
    public static IEnumerator WalkToFace([NotNull] NavigationCube.Face destinationFace, NavigationCube.Face prevFace, 
        Vector3 nextDirection, Transform entity, float moveSpeed, string walkAnimatorTriggerName, System.Action onComplete = null)
    {
        var animator = entity.GetComponentInChildren<Animator>();

        // If either face is invalid, the coroutine ends at once, still applying nextDirection and
        // calling onComplete.
        if (!prevFace.IsValid || !destinationFace.IsValid) {
            StopMove(animator, entity, nextDirection, onComplete);
            yield break;
        }

        // Looks on the Tile layer only, within 0.9 of the grid cell just outside the destination
        // face, for a MoveableEntity, then waits while it moves.
        var moveableEntity = NavigationCube.GetEntitiesInsideCubeSpaceBySphereDetection(destinationFace.GetGridPositionAwayFromFace(), 0.9f, 1 << LayerMask.NameToLayer("Tile"))
                                            .Where(arg => arg.GetComponent<MoveableEntity>() != null)
                                            .Select(arg => arg.GetComponent<MoveableEntity>())
                                            .FirstOrDefault();

        if (moveableEntity != null) {
            while(moveableEntity.MoveableState == MoveableEntity.BlockState.STATE_MOVE) {
                yield return null;
            }
        }

        var prevMonitor = prevFace.Cube.GetComponent<MovingEntityMonitor>();
        var destMonitor = destinationFace.Cube.GetComponent<MovingEntityMonitor>();

        NavigationCube.Face ownerFace = NavigationCube.GetCubeFaceOwningEntity(entity.gameObject);
		// entity still refers to same their previous face cube until later steps      
		if (ownerFace.IsValid) {
			// The entity is detached from its owning face without messages and parented to the
			// previous face's cube during the waits below. The face link is restored after them.
			ownerFace.Cube.RemoveEntity (entity.gameObject, sendAddRemoveEntityToFaceMessages:false, detachFromCube:true);
		}
        entity.parent = prevFace.Cube.transform;
        
        if (prevMonitor != null || destMonitor != null)
        {
            if (prevMonitor != null)
            {
                while (prevMonitor.IsMoving)
                {
                    yield return null;
                }
            }

            var distToLogicalDestFacePos = (destinationFace.Cube.PositionUsedByLinkDetection - prevFace.Cube.PositionUsedByLinkDetection).sqrMagnitude;
            var distToActualDestFacePos = (destinationFace.Cube.transform.position - prevFace.Cube.PositionUsedByLinkDetection).sqrMagnitude;
            // Waits on the destination cube only when its actual position is farther from the
            // previous cube than its logical link position, by more than 0.01 in squared distance.
            var doesNeedToWait = distToLogicalDestFacePos + 0.01f < distToActualDestFacePos;
            
            if (destMonitor != null && doesNeedToWait)
            {
                while (destMonitor.IsMoving)
                {
                    yield return null;
                }
            }
        }

        // our entity is now re-added to its owning face and ready to do actual logic cube->cube movement
        // which means its going to exist on 2 cubes for the remainder of this coroutine, which is fine.
		if (ownerFace.IsValid) {
			ownerFace.AddEntity (entity.gameObject, sendAddRemoveEntityToFaceMessages:false, resentAddEntityToFaceMessage:false, attachToCube:true);
		}
		var prevTilePosition = prevFace.Cube.transform.position + NavigationCube.GetFaceOffsetInWorldPosition(prevFace.FaceID, 1);
        var nextTilePosition = destinationFace.Cube.transform.position + NavigationCube.GetFaceOffsetInWorldPosition(destinationFace.FaceID, 1);

        animator.SetTrigger(walkAnimatorTriggerName);
        
	    var fallingEntity = entity.GetComponent<FallingEntity>();
        // "distance to start to rotate" should keep same rotation speed on different movement speed
        float distanceToStartToRotate = moveSpeed * 90 / 630;  // 630 = default turn speed in below code
        // UP and STAIRS_ANCHOR faces count as floors, and any other face is treated as vertical.
        var isPrevTileVertical = prevFace.FaceID != NavigationCube.Direction.UP && prevFace.FaceID != NavigationCube.Direction.STAIRS_ANCHOR;
        var isNextTileVertical = destinationFace.FaceID != NavigationCube.Direction.UP && destinationFace.FaceID != NavigationCube.Direction.STAIRS_ANCHOR;
        while(true)
        {
            var newPosition = Vector3.MoveTowards(entity.position, nextTilePosition, moveSpeed * Time.deltaTime);
		    entity.position = newPosition;

            var distanceToNextTilePosition = Vector3.Distance(entity.transform.position, nextTilePosition);
            var targetDir = entity.transform.forward;
            var turnSpeed = 630f;
            // Between two vertical faces the target is the current forward, so the heading stays
            // unchanged.
            if (isPrevTileVertical && isNextTileVertical)
            {
                targetDir = entity.forward;
            }
            else if (distanceToNextTilePosition <= distanceToStartToRotate) { // Too close to rotate by their given direction
                // Keep rotation speed similar to default turn speed (630 deg / sec)
                targetDir = nextDirection;
                if (isNextTileVertical)
                {
                    targetDir = nextTilePosition - prevTilePosition;
                }
                // Degrees per second that finish the turn exactly on arrival. For an angle of 90,
                // distance 0.5 and moveSpeed 2, this gives 360 degrees per second over the
                // remaining 0.25 s.
                turnSpeed = moveSpeed * Vector3.Angle(entity.transform.forward, targetDir) / distanceToNextTilePosition;
            }
            else  // Far enough to rotate toward it to next tile
            {
                var movementDirection = nextTilePosition;
                // The target is flattened to the entity's height, so the entity aims horizontally
                // at the next tile.
                movementDirection.y = entity.transform.position.y;
                targetDir = movementDirection - entity.transform.position;
            }

            var newDir = Vector3.RotateTowards(entity.transform.forward, targetDir, turnSpeed * Mathf.Deg2Rad * Time.deltaTime, 0.0F);
            entity.transform.rotation = Quaternion.LookRotation(newDir);

			// break prematurely if we hit the ground early (which can happen in limited circumstances)
			if (MathHelper.AreAlmostEqual(newPosition, nextTilePosition) || fallingEntity.IsFalling)
		    {
		        StopMove(animator, entity, Vector3.ProjectOnPlane(nextDirection, Vector3.up), onComplete);
				yield break;
		    }

		    yield return null;
        }
    }

    private static void StopMove(Animator animator, Transform entity, Vector3 nextDirection, System.Action onComplete)
    {
        var targetSkill = entity.GetComponent<FightAndDeathSkill>();
        var isAlive = targetSkill != null && targetSkill.IsAlive;
        // Only living entities with a FightAndDeathSkill are turned, and a zero direction is
        // skipped. onComplete runs in every case.
        if (isAlive && !MathHelper.AreAlmostEqual(nextDirection, Vector3.zero))
        {
            entity.forward = nextDirection;
        }
        
        if (onComplete != null)
        {
            onComplete();
        }
    }

    [CanBeNull]
    public static GameObject GetEntityInLineOfSight([NotNull] GameObject originEntity, System.Predicate<GameObject> otherEntityPredicate, Vector3 direction, int maxDistance) {
        var originPos = NavigationCube.GetCubeFaceOwningEntity(originEntity).Cube.GridPosition;
        // The direction is snapped to one of the face directions, so the search runs along a
        // single grid axis.
        var searchDirection = NavigationCube.FACE_DIRECTIONS[NavigationCube.GetDirectionFromVector(direction)];

		for (int i = 0; i < maxDistance; ++i) {
			// Checks cells 1 to maxDistance away: maxDistance 3 checks offsets 1, 2 and 3, and 0
			// or less returns null.
			var searchPos = originPos + (i + 1) * searchDirection;
            var searchedCube = NavigationCube.GetCubeByGridPosition (searchPos);
			GameObject searchedEntity = null;
			if (searchedCube) {
				searchedEntity = searchedCube.GetEntitiesByFace (NavigationCube.Direction.UP).FirstOrDefault (arg => otherEntityPredicate (arg));
			}
			if (searchedEntity) {
				return searchedEntity;
			}

			// A cube directly above the searched cell counts as a wall. This check follows the
			// entity check, so an entity on that cell is still found.
			if (NavigationCube.GetCubeByGridPosition (searchPos + Vector3.up)) {
				break;
			}

            // Blocked by BlockingEntity i.e vines
			if (searchedCube && searchedCube.GetEntitiesByFace (NavigationCube.Direction.UP).Any (arg => {
                var blocking = arg.GetComponent<BlockingEntity>();
                return blocking && blocking.IsBlockingLineOfSight(searchDirection);
            })) {
				break;
			}
		}
		return null;
	}
}
