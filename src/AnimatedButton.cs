using UnityEngine.UI;

/// <summary>
/// A HUD button (restart, main menu) whose presses the button's Animator shows; clicks go through
/// Button.onClick.
/// </summary>
public class AnimatedButton : Button
{
}
