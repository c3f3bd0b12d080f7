// Stand-in for the engine's animator data types: AnimatorStateInfo, AnimatorTransitionInfo, AnimatorClipInfo, Avatar, AnimatorCullingMode, RuntimeAnimatorController.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, whose culling mode also has CullUpdateTransforms (1) between these two, this
	/// stub has only these two values.
	/// </summary>
	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullCompletely = 2 }

	public struct AnimatorStateInfo
	{
		internal string m_Name;
		public int shortNameHash { get; internal set; }
		public int fullPathHash { get; internal set; }
		public int tagHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public float speed { get; internal set; }
		public bool loop { get; internal set; }
		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return h == shortNameHash || h == fullPathHash;
		}
	}

	public struct AnimatorTransitionInfo
	{
		public int nameHash { get; internal set; }
	}

	public class Avatar : Object { }

	/// <summary>
	/// Only the clip here; Unity's AnimatorClipInfo also carries the clip's blend weight.
	/// </summary>
	public struct AnimatorClipInfo
	{
		internal AnimationClip m_Clip;
		public AnimationClip clip { get { return m_Clip; } }
	}

	// The controller asset: the states, transitions and events that the host defines (EngineHost.Animation.cs).
	public class RuntimeAnimatorController : Object
	{
		internal class State
		{
			public string Name, Path, Machine;
			public int ShortHash, FullHash, TagHash;
			public float Length;
			public bool Loop, HoldAtEnd, HasRootMotion;
			public Vector3 RootVelocity, RootAngularVelocity;
			public StateMachineBehaviour[] Behaviours;
			public AnimationClip Clip;
			public List<(float t, string method, object arg)> Events = new List<(float, string, object)>();
		}
		internal class Transition { public State From, To; public int Param; public object Value; public bool AtEnd; }

		internal readonly List<State> m_States = new List<State>();
		internal readonly Dictionary<string, StateMachineBehaviour[]> m_Machines = new Dictionary<string, StateMachineBehaviour[]>();
		internal readonly List<Transition> m_Transitions = new List<Transition>();
		internal State m_Default;

		internal State FindState(int hash)
		{
			foreach (var s in m_States) if (s.ShortHash == hash || s.FullHash == hash) return s;
			return null;
		}
		internal State FindState(string name)
		{
			if (name == null) return null;
			foreach (var s in m_States) if (s.Path == name || s.Name == name) return s;
			return FindState(Animator.StringToHash(name));
		}
	}
}
