/// <summary>
/// Something under a WaterEntityRoot that follows its water gate's level (water cells, floating
/// blocks).
/// </summary>
public interface IWaterLevel
{
	/// <summary>
	/// Called when the gate sets up its water, before any change.
	/// </summary>
	void InitWaterLevel(WaterGate waterGate);

	void OnWaterLevelChanged(WaterGate waterGate);
}
