// The stand-in's host API (not an engine name), rendering part: reset of the render settings.
namespace UnityEngine
{
	public static partial class EngineHost
	{
		static partial void OnReset_Rendering() { RenderSettings.fog = false; }
	}
}
