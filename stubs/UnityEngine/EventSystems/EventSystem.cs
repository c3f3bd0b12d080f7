// Stand-in for the engine's EventSystem: the current one and the selected object (pointer input is sent by EngineHost.ClickUI).
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;

		public static EventSystem current
		{
			get { return s_Current; }
			set { s_Current = value; }
		}


		internal override void Internal_OnEnable() { if (s_Current == null) s_Current = this; }
		internal override void Internal_OnDisable() { if (s_Current == this) s_Current = null; }
	}
}
