/// <summary>
/// Base of the plain (non-component) managers that exist once; the instance is created on first
/// use.
/// </summary>
public class Singleton<T> where T : new()
{
	/********************* Variables / Objects *********************/

	// Runtime

	private static T s_Instance;
	private static bool s_IsCreated;

	/********************* Getters & Setters *********************/

	public static T Instance
	{
		get
		{
			if (!s_IsCreated)
			{
				s_Instance = new T();
				s_IsCreated = true;
			}
			return s_Instance;
		}
	}
}
