using UnityEngine;

/// <summary>
/// Finds the water cell at a world position, and is told where something moves or lands in water;
/// the ripple there is the water surfaces' drawing.
/// </summary>
public class WaterEffectManager : MonoSingleton<WaterEffectManager>
{
	/********************* Methods *********************/

	/// <summary>
	/// Something moved or landed at position with a strength (0.15 for a step, 1 for a fall); the ripple
	/// it makes in water is drawn by the water surfaces, so nothing is kept here.
	/// </summary>
	public void TriggerWaterEffect(Vector3 position, float strength)
	{
	}

	/// <summary>
	/// The water cell of the grid cell holding position, or null when that cell is not under water.
	/// With mustBeSubmerged, a cell at the water surface (semi-active) does not count.
	/// </summary>
	public WaterEntity GetWaterEntityAtWorldPosition(Vector3 position, bool mustBeSubmerged)
	{
		Vector3 gridPosition = NavigationCube.ConvertWorldPositionToGridCoord(position);
		foreach (WaterEntity water in FindObjectsOfType<WaterEntity>())
		{
			if ((water.IsActive() || (!mustBeSubmerged && water.IsSemiActive()))
				&& NavigationCube.ConvertWorldPositionToGridCoord(water.transform.position) == gridPosition)
			{
				return water;
			}
		}
		return null;
	}

	/// <summary>
	/// Called on level restart; the manager keeps nothing to reset.
	/// </summary>
	public void ResetRuntime()
	{
	}
}
