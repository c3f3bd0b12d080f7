using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the water cell at a world position, and starts a ripple where something moves or lands
/// in water. The ripples are kept until they fade; drawing them is the water surfaces' business.
/// </summary>
public class WaterEffectManager : MonoSingleton<WaterEffectManager>
{
	/// <summary>
	/// A ripple started at a position with a strength (0.15 for a step, 1 for a fall).
	/// </summary>
	public struct Ripple
	{
		public Vector3 Position;
		public float Strength;
		public float StartTime;
	}

	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("Seconds a ripple lasts before it fades out.")]
	protected float m_RippleDuration = 1.0f;

	// Runtime

	protected List<Ripple> m_Ripples = new List<Ripple>();

	/********************* Getters & Setters *********************/

	/// <summary>
	/// The ripples that have not faded yet.
	/// </summary>
	public List<Ripple> Ripples
	{
		get { return m_Ripples; }
	}

	/********************* Methods *********************/

	/// <summary>
	/// Starts a ripple when position is in water; does nothing on dry ground.
	/// </summary>
	public void TriggerWaterEffect(Vector3 position, float strength)
	{
		if (GetWaterEntityAtWorldPosition(position, false) != null)
		{
			m_Ripples.Add(new Ripple { Position = position, Strength = strength, StartTime = Time.time });
		}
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
	/// Called on level restart: drops every ripple.
	/// </summary>
	public void ResetRuntime()
	{
		m_Ripples.Clear();
	}

	private void Update()
	{
		m_Ripples.RemoveAll(ripple => Time.time - ripple.StartTime > m_RippleDuration);
	}
}
