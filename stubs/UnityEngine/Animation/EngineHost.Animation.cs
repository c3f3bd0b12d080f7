// The stand-in's host API (not an engine name), animation part: how the host defines controllers, states, transitions and events.
using System.Collections.Generic;
using State = UnityEngine.RuntimeAnimatorController.State;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static RuntimeAnimatorController CreateController(string name)
		{
			return new RuntimeAnimatorController { name = name };
		}

		// name: "State" or "SubMachine/State". The first state defined is the default one until SetDefaultState.
		public static void DefineState(RuntimeAnimatorController c, string name, float length, string tag = null, bool loop = false, params StateMachineBehaviour[] behaviours)
		{
			int slash = name.LastIndexOf('/');
			var s = new State
			{
				Name = slash < 0 ? name : name.Substring(slash + 1),
				Machine = slash < 0 ? null : name.Substring(0, slash).Replace('/', '.'),
				Path = name.Replace('/', '.'),
				Length = length, Loop = loop, Behaviours = behaviours,
			};
			s.ShortHash = Animator.StringToHash(s.Name);
			s.FullHash = Animator.StringToHash("Base Layer." + s.Path);
			s.TagHash = Animator.StringToHash(tag ?? "");
			s.Clip = new AnimationClip { name = s.Name };
			s.Clip.m_Length = length;
			s.Clip.m_Loop = loop;
			int i = c.m_States.FindIndex(x => x.Path == s.Path);
			if (i >= 0) { if (c.m_Default == c.m_States[i]) c.m_Default = s; c.m_States[i] = s; }
			else c.m_States.Add(s);
		}

		// Behaviours on a sub-state machine ("SubMachine"): OnStateMachineEnter/Exit, and the state callbacks of each of its states.
		public static void DefineStateMachine(RuntimeAnimatorController c, string machine, params StateMachineBehaviour[] behaviours)
		{
			c.m_Machines[machine.Replace('/', '.')] = behaviours;
		}

		public static void SetDefaultState(RuntimeAnimatorController c, string name)
		{
			c.m_Default = Find(c, name);
		}

		// At normalizedTime (0..1) of the state, calls `method` by name on the Animator's object's scripts, with arg (int, float, string, object or null).
		public static void AddAnimationEvent(RuntimeAnimatorController c, string stateName, float normalizedTime, string method, object arg = null)
		{
			State s = Find(c, stateName);
			s.Events.Add((normalizedTime, method, arg));
			s.Events.Sort((a, b) => a.t.CompareTo(b.t));
			var e = new AnimationEvent { functionName = method, time = normalizedTime * s.Length, objectReferenceParameter = arg as Object };
			if (arg is int iv) e.intParameter = iv;
			else if (arg is float fv) e.floatParameter = fv;
			else if (arg is string sv) e.stringParameter = sv;
			var list = new List<AnimationEvent>(s.Clip.events) { e };
			list.Sort((a, b) => a.time.CompareTo(b.time));
			s.Clip.events = list.ToArray();
		}

		// Root motion of a state: a translation per second in the Animator's local axes and a rotation (Euler degrees) per second.
		public static void SetRootMotion(RuntimeAnimatorController c, string stateName, Vector3 localVelocity, Vector3 eulerPerSecond)
		{
			State s = Find(c, stateName);
			s.HasRootMotion = true;
			s.RootVelocity = localVelocity;
			s.RootAngularVelocity = eulerPerSecond;
		}

		// from null: from any state (never to itself). param null: leaves `from` when it finishes.
		// value null: param is a trigger (consumed); bool/int: equals; float: param greater than value.
		// atEnd: a transition with exit time: taken when `from` finishes and its condition holds (the first such wins).
		public static void AddTransition(RuntimeAnimatorController c, string from, string to, string param, object value = null, bool atEnd = false)
		{
			c.m_Transitions.Add(new RuntimeAnimatorController.Transition
			{
				From = from == null ? null : Find(c, from), To = Find(c, to),
				Param = param == null ? 0 : Animator.StringToHash(param), Value = value, AtEnd = param == null || atEnd,
			});
		}

		// A non-looping state that stays at its end instead of returning to the default state.
		public static void HoldAtEnd(RuntimeAnimatorController c, string stateName)
		{
			Find(c, stateName).HoldAtEnd = true;
		}

		// A clip for the legacy Animation component (Animation.AddClip).
		public static AnimationClip CreateClip(string name, float length, bool loop = false)
		{
			var clip = new AnimationClip { name = name };
			clip.m_Length = length;
			clip.m_Loop = loop;
			return clip;
		}

		static State Find(RuntimeAnimatorController c, string name)
		{
			State s = c.FindState(name) ?? c.FindState(name.Replace('/', '.'));
			if (s == null) throw new System.ArgumentException("No state '" + name + "' in controller " + c.name);
			return s;
		}
	}
}
