// Stand-in for the engine's Canvas, CanvasRenderer, CanvasScaler and GraphicRaycaster: components that only hold state here (a disabled raycaster blocks EngineHost.ClickUI).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour { }
	public sealed class CanvasRenderer : Component { }
}

namespace UnityEngine.UI
{
	public class CanvasScaler : EventSystems.UIBehaviour { }
	public class GraphicRaycaster : EventSystems.UIBehaviour { }
}
