// Stand-in for the Fabric audio middleware's namespace: the scripts only import it, so it holds one marker type.
namespace Fabric
{
	internal static class FabricMarker { }
}
