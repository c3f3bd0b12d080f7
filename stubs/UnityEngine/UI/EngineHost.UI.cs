// The stand-in's own host API (not an engine name), UI part: a click on a UI object as the engine's input module would send it.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		// Sends pointer down, up and click to the nearest handlers at or above `target` (a Button invokes onClick).
		// Returns false when nothing could take the click: the object inactive, its canvas disabled, or the canvas's GraphicRaycaster disabled.
		public static bool ClickUI(GameObject target, Vector2 screenPosition = default(Vector2))
		{
			if (target == null || !target.activeInHierarchy || IsRaycastBlocked(target.transform)) return false;
			var data = new PointerEventData(EventSystem.current)
			{
				position = screenPosition, button = PointerEventData.InputButton.Left
			};
			bool handled = SendUI<IPointerDownHandler>(target, h => h.OnPointerDown(data));
			handled |= SendUI<IPointerUpHandler>(target, h => h.OnPointerUp(data));
			handled |= SendUI<IPointerClickHandler>(target, h => h.OnPointerClick(data));
			return handled;
		}

		static bool IsRaycastBlocked(Transform t)
		{
			for (; t != null; t = t.parent)
			{
				Canvas canvas = t.GetComponent<Canvas>();
				if (canvas == null) continue;
				if (!canvas.enabled) return true;
				GraphicRaycaster raycaster = t.GetComponent<GraphicRaycaster>();
				if (raycaster != null) return !raycaster.enabled;
			}
			return false;
		}

		static bool SendUI<T>(GameObject target, System.Action<T> send) where T : class, IEventSystemHandler
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				bool found = false;
				foreach (Component c in t.GetComponents<Component>())
				{
					T h = c as T;
					Behaviour b = c as Behaviour;
					if (h == null || (b != null && !b.isActiveAndEnabled)) continue;
					found = true;
					send(h);
				}
				if (found) return true;
			}
			return false;
		}
	}
}
