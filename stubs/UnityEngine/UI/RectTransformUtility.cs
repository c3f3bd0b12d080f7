// Stand-in for the engine's RectTransformUtility: whether a screen point falls inside a RectTransform's rect.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// Without a camera (an overlay canvas) screen and world coordinates agree; with one, the point is cast onto the rect's plane.
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector3 world = screenPoint;
			if (cam != null)
			{
				Ray ray = cam.ScreenPointToRay(screenPoint);
				float facing = Vector3.Dot(ray.direction, rect.forward);
				if (Mathf.Abs(facing) < 1e-6f) return false;
				world = ray.origin + ray.direction * (Vector3.Dot(rect.position - ray.origin, rect.forward) / facing);
			}
			return rect.rect.Contains(rect.InverseTransformPoint(world));
		}
	}
}
