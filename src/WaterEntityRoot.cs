/*
 * Passes a WaterGate's initial and changed levels on to every IWaterLevel component on this object
 * and beneath it, which are looked up again on each call.
 */
using UnityEngine;

[RequireComponent(typeof(SnapToGrid))]
public class WaterEntityRoot : MonoBehaviour
{
    private IWaterLevel[] WaterEntities
    {
        get
        {
            return GetComponentsInChildren<IWaterLevel>();
        }
    }

    public void InitWaterLevel(WaterGate waterGate)
    {
        foreach (IWaterLevel e in WaterEntities)
        {
            e.InitWaterLevel(waterGate);
        }
    }

    public void UpdateWaterLevel(WaterGate waterGate)
    {
        foreach (IWaterLevel e in WaterEntities)
        {
            e.OnWaterLevelChanged(waterGate);
        }
    }
}
