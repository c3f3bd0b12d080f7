// The stand-in's own host class (not an engine name), input part: what the player's fingers, mouse,
// buttons and keys do this frame, and the screen size.
namespace UnityEngine
{
	public static partial class EngineHost
	{
		// This frame's touches, as given; the mouse follows the first one.
		public static void SetTouches(params UnityEngine.Touch[] touches) { Input.SetTouches(touches); }

		// One finger at a screen position in a phase; deltaPosition from its last position.
		public static void Touch(Vector2 screenPos, TouchPhase phase)
		{
			Vector2 last = Input.s_Touches.Count > 0 ? Input.s_Touches[0].position : screenPos;
			var t = new UnityEngine.Touch
			{
				position = screenPos, phase = phase, deltaTime = Time.deltaTime,
				deltaPosition = phase == TouchPhase.Began ? Vector2.zero : screenPos - last,
			};
			Input.SetTouches(new[] { t });
		}

		// The mouse position and left button; pressing or releasing shows as down/up this frame.
		public static void SetMouse(Vector2 pos, bool button0) { Input.SetMouse(pos, button0); }

		// A virtual button (e.g. "Cancel"): down this frame, up the next.
		public static void PressButton(string name) { Input.s_Buttons.Press(name); }

		// A key: down this frame, up the next.
		public static void PressKey(KeyCode key) { Input.s_Keys.Press(key); }

		static partial void OnReset_Input()
		{
			Input.Internal_Reset();
		}

		static partial void OnReset_Physics()
		{
			Physics.Internal_ResetTriggers();
			Random.InitState(Random.DefaultSeed);
		}
	}
}
