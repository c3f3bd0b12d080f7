/// <summary>
/// Something that reacts when the player taps it; a GodActionInputController on the same object
/// passes the tap on.
/// </summary>
public interface ITapInteractable
{
	void OnTap();
}
