// Stand-in for the engine's Canvas (with its RenderMode), CanvasRenderer, CanvasScaler and GraphicRaycaster: components that only hold state here (a disabled raycaster blocks EngineHost.ClickUI).
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
	}
	public sealed class CanvasRenderer : Component { }
}

namespace UnityEngine.UI
{
	public class CanvasScaler : EventSystems.UIBehaviour { }
	public class GraphicRaycaster : EventSystems.UIBehaviour { }
}
