// Stand-in for the engine's Input: this frame's touches, mouse, buttons and keys, as the host set them
// (EngineHost.Input.cs); plus the engine's OnMouseDown/OnMouseUp/OnMouseUpAsButton messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public enum KeyCode { Space = 32, C = 99 }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		// Presses of named buttons or keys: down and held this frame, released (up) the next frame.
		internal class Presses<T>
		{
			readonly HashSet<T> m_Down = new HashSet<T>(), m_Held = new HashSet<T>(), m_Up = new HashSet<T>(), m_ReleaseNext = new HashSet<T>();
			public bool Down(T k) { return m_Down.Contains(k); }
			public bool Up(T k) { return m_Up.Contains(k); }
			public void Press(T k) { if (m_Held.Add(k)) m_Down.Add(k); m_ReleaseNext.Add(k); }
			public void EndFrame()
			{
				m_Down.Clear(); m_Up.Clear();
				foreach (var k in m_ReleaseNext) { m_Held.Remove(k); m_Up.Add(k); }
				m_ReleaseNext.Clear();
			}
			public void Clear() { m_Down.Clear(); m_Held.Clear(); m_Up.Clear(); m_ReleaseNext.Clear(); }
		}

		internal static readonly List<Touch> s_Touches = new List<Touch>();
		internal static readonly Presses<string> s_Buttons = new Presses<string>();
		internal static readonly Presses<KeyCode> s_Keys = new Presses<KeyCode>();
		static readonly bool[] s_MouseHeld = new bool[3], s_MouseDown = new bool[3], s_MouseUp = new bool[3];
		static Vector3 s_MousePosition;
		static GameObject s_MouseDownTarget;

		public static bool simulateMouseWithTouches = true;

		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch[] touches { get { return s_Touches.ToArray(); } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }

		public static Vector3 mousePosition { get { return s_MousePosition; } }
		public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && s_MouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && s_MouseDown[button]; }
		public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && s_MouseUp[button]; }

		public static bool GetButtonUp(string buttonName) { return s_Buttons.Up(buttonName); }

		public static bool GetKeyDown(KeyCode key) { return s_Keys.Down(key); }

		// Sets the mouse; a change of a button's held state makes it down/up for this frame.
		internal static void SetMouse(Vector2 position, bool button0)
		{
			s_MousePosition = new Vector3(position.x, position.y, 0f);
			if (button0 && !s_MouseHeld[0]) s_MouseDown[0] = true;
			if (!button0 && s_MouseHeld[0]) s_MouseUp[0] = true;
			s_MouseHeld[0] = button0;
		}

		internal static void SetTouches(Touch[] touches)
		{
			s_Touches.Clear();
			s_Touches.AddRange(touches);
			if (simulateMouseWithTouches && touches.Length > 0)
			{
				TouchPhase p = touches[0].phase;
				SetMouse(touches[0].position, p == TouchPhase.Began || p == TouchPhase.Moved || p == TouchPhase.Stationary);
			}
		}

		// The collider under the mouse: cameras by depth, highest first, each with its culling mask;
		// the nearest hit of the first camera that hits anything.
		static Collider MouseHit()
		{
			var cams = Camera.Live();
			cams.RemoveAll(c => c.targetTexture != null);
			cams.Sort((p, q) => q.depth.CompareTo(p.depth));
			foreach (var cam in cams)
			{
				RaycastHit hit;
				Ray ray = cam.ScreenPointToRay(s_MousePosition);
				if (Physics.Raycast(ray, out hit, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & Physics.DefaultRaycastLayers))
					return hit.collider;
			}
			return null;
		}

		// The object that gets a collider's mouse messages: its Rigidbody's object if it has one.
		static GameObject MouseTarget(Collider c)
		{
			if (c == null) return null;
			Rigidbody rb = c.attachedRigidbody;
			return rb != null ? rb.gameObject : c.gameObject;
		}

		internal static void Internal_DispatchMouseEvents()
		{
			if (s_MouseDown[0])
			{
				s_MouseDownTarget = MouseTarget(MouseHit());
				if (s_MouseDownTarget != null) s_MouseDownTarget.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
			}
			if (s_MouseUp[0])
			{
				GameObject target = s_MouseDownTarget;
				s_MouseDownTarget = null;
				if (target != null)
				{
					target.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
					if (target != null && MouseTarget(MouseHit()) == target)
						target.SendMessage("OnMouseUpAsButton", null, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		// Clears this frame's down/up flags; touches that ended go away, the others become Stationary.
		internal static void Internal_EndFrame()
		{
			Array.Clear(s_MouseDown, 0, 3);
			Array.Clear(s_MouseUp, 0, 3);
			s_Buttons.EndFrame();
			s_Keys.EndFrame();
			s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < s_Touches.Count; i++)
			{
				Touch t = s_Touches[i];
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				s_Touches[i] = t;
			}
		}

		internal static void Internal_Reset()
		{
			s_Touches.Clear();
			s_Buttons.Clear();
			s_Keys.Clear();
			Array.Clear(s_MouseHeld, 0, 3);
			Array.Clear(s_MouseDown, 0, 3);
			Array.Clear(s_MouseUp, 0, 3);
			s_MousePosition = Vector3.zero;
			s_MouseDownTarget = null;
		}
	}
}
