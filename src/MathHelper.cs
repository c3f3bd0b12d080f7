using UnityEngine;

/// <summary>
/// Vector comparisons and relative-direction helpers shared by the entities and their animation
/// states.
/// </summary>
public static class MathHelper
{
	/// <summary>
	/// Where a target lies relative to a transform, seen from above. The animators use the value as
	/// a clip index (PlayerRunState), so the order must stay.
	/// </summary>
	public enum TargetRelativeDirection
	{
		FRONT,
		BACK,
		LEFT,
		RIGHT
	}

	/// <summary>
	/// True when a and b are no farther apart than epsilon.
	/// </summary>
	public static bool AreAlmostEqual(Vector3 a, Vector3 b, float epsilon = 0.001f)
	{
		return (a - b).sqrMagnitude <= epsilon * epsilon;
	}

	/// <summary>
	/// FRONT when direction is within 45 degrees of the transform's forward on the horizontal
	/// plane, BACK within 45 degrees of its back, otherwise LEFT or RIGHT. A vertical or zero
	/// direction gives FRONT.
	/// </summary>
	public static TargetRelativeDirection ComputeRelativeDirectionToDirection(Transform transform, Vector3 direction)
	{
		Vector3 flatDirection = Vector3.ProjectOnPlane(direction, Vector3.up);
		if (flatDirection.sqrMagnitude < 1e-6f)
		{
			return TargetRelativeDirection.FRONT;
		}

		float angle = Vector3.Angle(Vector3.ProjectOnPlane(transform.forward, Vector3.up), flatDirection);
		if (angle <= 45.0f)
		{
			return TargetRelativeDirection.FRONT;
		}
		if (angle >= 135.0f)
		{
			return TargetRelativeDirection.BACK;
		}
		return Vector3.Dot(transform.right, flatDirection) > 0.0f ? TargetRelativeDirection.RIGHT : TargetRelativeDirection.LEFT;
	}

	public static TargetRelativeDirection ComputeRelativeDirectionToPosition(Transform transform, Vector3 position)
	{
		return ComputeRelativeDirectionToDirection(transform, position - transform.position);
	}

	/// <summary>
	/// True when the two grid positions lie on one line parallel to a grid axis, that is when at
	/// least two of their coordinates are equal. Equal positions count.
	/// </summary>
	public static bool IsInSameAxisLine(Vector3 a, Vector3 b)
	{
		int equalCoordinates = 0;
		for (int i = 0; i < 3; ++i)
		{
			if (Mathf.Abs(a[i] - b[i]) < 0.01f)
			{
				++equalCoordinates;
			}
		}
		return equalCoordinates >= 2;
	}

	/// <summary>
	/// True when testDirection points the same way as direction. A zero testDirection (the target
	/// is on the tested position itself) counts as the same direction.
	/// </summary>
	public static bool IsInSameDirection(Vector3 direction, Vector3 testDirection)
	{
		if (testDirection.sqrMagnitude < 1e-6f)
		{
			return true;
		}
		return Vector3.Dot(direction.normalized, testDirection.normalized) > 0.99f;
	}
}
