using UnityEngine;

/// <summary>
/// Base of the scene managers that exist once: Awake registers the instance, and Instance falls
/// back to searching the active objects. It is never created on demand, so Instance is null when
/// the scene holds none (callers test for that).
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	/********************* Variables / Objects *********************/

	// Runtime

	/// <summary>
	/// The first instance that woke up; a later copy (a scene's own copy of a manager that outlives
	/// scene loads) leaves it in place. A destroyed instance compares equal to null, so the next
	/// one registers, and Instance searches again once it is gone.
	/// </summary>
	private static T s_Instance;

	/********************* Getters & Setters *********************/

	public static T Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType<T>();
			}
			return s_Instance;
		}
	}

	/********************* Methods *********************/

	/// <summary>
	/// Subclasses that override Awake must call base.Awake() first.
	/// </summary>
	protected virtual void Awake()
	{
		if (s_Instance == null)
		{
			s_Instance = (T)this;
		}
	}
}
