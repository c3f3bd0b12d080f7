using UnityEngine;

/// <summary>
/// This class is attached to the earthquake start tile. These tile are not in a Collapsable on crack mode. This means that they never
/// can be cracked by a normal tile, but rather direclty by an earthquake tile. This gives to each earthquake start tile the posibility
/// to start an earthquake crasking all its affected tiles with the "per range cracking mechanism. The earthquake tile needs anyway to
/// be triggered by the correct collapsable tile (to collapse or set to cracked)
///
/// Implementation detail; as it is not crackto by a normal tile, crack must be called manually, and should have isEarthquake = true, as
/// if a normal tile was located at it's position and cracked, there is no reason why the other tiles it cracked should collapse
/// (checking this case could be done, the purpose would be to avoid out of screen earthquake start ???)
///
/// </summary>
[RequireComponent(typeof(CrackedTile))]
[RequireComponent(typeof(EventListener))]
public class EarthquakeStartTile : MonoBehaviour
{
    void Start()
    {
        var listener = GetComponent<EventListener>();
        listener.Register(OnTrigger);
    }

    private void OnTrigger()
    {
        var startTile = GetComponent<CrackedTile>();
        // Repeated triggers on a tile that is already cracked do not restart the wave.
        if (startTile.IsCracked == false) {
            startTile.Crack(true);
            startTile.PlayCrackTileAnim();
        }
    }
}
