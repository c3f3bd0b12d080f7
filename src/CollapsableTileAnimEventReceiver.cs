using UnityEngine;


/// <summary>
/// This script is set to the actual animated tile, children of a stone brigde.
/// It has such a simpler implementation, just to trigger the closest collapsable script.
/// </summary>
public class CollapsableTileAnimEventReceiver : MonoBehaviour
{
	private StoneBridge m_StoneBridge;
	
	
	private void Start()
	{
		m_StoneBridge = GetComponentInParent<StoneBridge>();
	}
	
	/// <summary>
	/// This is called by an animation event on the tile. It does nothing when no StoneBridge parent
	/// exists.
	/// </summary>
	private void OnTriggerNextTile()
	{
		if (null != m_StoneBridge) {
            m_StoneBridge.TriggerNextTile();
        }
    }
    
}
