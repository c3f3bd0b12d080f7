// Stand-in for the engine's Animator: parameters, triggers and the host-defined states of a controller, advanced once a frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using State = UnityEngine.RuntimeAnimatorController.State;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		[SerializeField] RuntimeAnimatorController m_Controller;
		[SerializeField] AnimatorCullingMode m_CullingMode;
		[SerializeField] bool m_ApplyRootMotion;
		[SerializeField] Avatar m_Avatar;

		float m_Speed = 1f;
		State m_State, m_Pending;
		float m_Time, m_PendingTime;
		readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
		readonly List<int> m_Triggers = new List<int>();
		readonly Dictionary<StateMachineBehaviour, StateMachineBehaviour> m_Clones = new Dictionary<StateMachineBehaviour, StateMachineBehaviour>();
		Vector3 m_DeltaPosition;
		Quaternion m_DeltaRotation = Quaternion.identity;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; m_Clones.Clear(); ResetRuntime(); }
		}
		public Avatar avatar { get { return m_Avatar; } set { m_Avatar = value; } }
		public float speed { get { return m_Speed; } set { m_Speed = value; } }
		public AnimatorCullingMode cullingMode { get { return m_CullingMode; } set { m_CullingMode = value; } }
		public Vector3 deltaPosition { get { return m_DeltaPosition; } }
		public Quaternion deltaRotation { get { return m_DeltaRotation; } }

		// CRC32 of the UTF-8 bytes, as a stable name hash.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return unchecked((int)~crc);
		}

		// Parameters
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { if (!m_Triggers.Contains(id)) m_Triggers.Add(id); }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { m_Triggers.Remove(id); }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		/// <summary>
		/// In Unity a bool acts only through the transitions that test it. This stub also enters a
		/// state named like the bool.
		/// </summary>
		public void SetBool(int id, bool value)
		{
			// A bool named like a state enters it when it turns true.
			if (value && !GetBool(id) && m_Controller != null && m_Controller.FindState(id) != null) SetTrigger(id);
			m_Params[id] = value;
		}
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return m_Triggers.Contains(id) || (m_Params.TryGetValue(id, out var v) && v is bool b && b); }
		public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_Params[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { return m_Params.TryGetValue(id, out var v) && v is int i ? i : 0; }
		public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { m_Params[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { return m_Params.TryGetValue(id, out var v) && v is float f ? f : 0f; }

		// States
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			// layerIndex is ignored because this stub runs a single layer, whereas Unity keeps a
			// current state per layer.
			if (m_State != null) return Info(m_State, m_Time);
			State d = DefaultState();
			return d != null ? Info(d, 0f) : default(AnimatorStateInfo);
		}
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			State s = m_State ?? DefaultState();
			return s == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { m_Clip = s.Clip } };
		}
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (m_Controller != null) Request(m_Controller.FindState(stateName), normalizedTime);
		}
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (m_Controller == null) return;
			// Hash 0 means the current state.
			Request(stateNameHash == 0 ? (m_Pending ?? m_State ?? DefaultState()) : m_Controller.FindState(stateNameHash), normalizedTime);
		}
		public void Rebind() { ResetRuntime(); }
		// Transitions here are instant and no MatchTarget runs: there is never one to interrupt.
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return default(AnimatorTransitionInfo); }
		public void InterruptMatchTarget(bool completeMatch = true) { }

		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			if (m_Controller == null) return null;
			foreach (var s in m_Controller.m_States)
				foreach (var b in Behaviours(s))
					if (b is T t) return t;
			return null;
		}

		void Request(State s, float normalizedTime)
		{
			if (s == null || !gameObject.activeInHierarchy) return;
			if (float.IsNegativeInfinity(normalizedTime))
			{
				if (m_Pending == null && s == m_State) return;
				normalizedTime = 0f;
			}
			m_Pending = s;
			m_PendingTime = normalizedTime;
		}

		void ResetRuntime()
		{
			m_State = m_Pending = null;
			m_Time = 0f;
			m_Params.Clear();
			m_Triggers.Clear();
			m_DeltaPosition = Vector3.zero;
			m_DeltaRotation = Quaternion.identity;
		}

		// Deactivating the object resets the state; disabling the component only pauses it where it is.
		internal override void Internal_OnDisable() { if (!gameObject.activeInHierarchy) ResetRuntime(); }

		State DefaultState()
		{
			if (m_Controller == null) return null;
			return m_Controller.m_Default ?? (m_Controller.m_States.Count > 0 ? m_Controller.m_States[0] : null);
		}

		AnimatorStateInfo Info(State s, float t)
		{
			return new AnimatorStateInfo
			{
				m_Name = s.Name, shortNameHash = s.ShortHash, fullPathHash = s.FullHash, tagHash = s.TagHash,
				normalizedTime = t, length = s.Length, loop = s.Loop, speed = 1f
			};
		}

		// The per-Animator copies of the machine's and the state's behaviours.
		List<StateMachineBehaviour> Behaviours(State s)
		{
			var list = new List<StateMachineBehaviour>();
			if (s.Machine != null && m_Controller.m_Machines.TryGetValue(s.Machine, out var mb))
				foreach (var b in mb) list.Add(Clone(b));
			if (s.Behaviours != null)
				foreach (var b in s.Behaviours) if (!list.Contains(Clone(b))) list.Add(Clone(b));
			return list;
		}
		List<StateMachineBehaviour> MachineBehaviours(string machine)
		{
			var list = new List<StateMachineBehaviour>();
			if (machine != null && m_Controller.m_Machines.TryGetValue(machine, out var mb))
				foreach (var b in mb) list.Add(Clone(b));
			return list;
		}

		StateMachineBehaviour Clone(StateMachineBehaviour template)
		{
			if (template == null) return null;
			if (m_Clones.TryGetValue(template, out var c)) return c;
			c = (StateMachineBehaviour)Activator.CreateInstance(template.GetType(), true);
			for (Type t = template.GetType(); t != null && t != typeof(StateMachineBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly)
						f.SetValue(c, f.GetValue(template));
			c.name = template.name;
			m_Clones[template] = c;
			// A ScriptableObject's OnEnable runs as the instance is made (CompanionClimbState finds its entity there).
			c.GetType().GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
			return c;
		}

		void Enter(State s, float t)
		{
			State old = m_State;
			if (old != null)
			{
				var info = Info(old, m_Time);
				foreach (var b in Behaviours(old)) b?.OnStateExit(this, info, 0);
				if (old.Machine != null && old.Machine != s.Machine)
					foreach (var b in MachineBehaviours(old.Machine)) b?.OnStateMachineExit(this, StringToHash("Base Layer." + old.Machine));
			}
			m_State = s;
			m_Time = t;
			if (s.Machine != null && (old == null || old.Machine != s.Machine))
				foreach (var b in MachineBehaviours(s.Machine)) b?.OnStateMachineEnter(this, StringToHash("Base Layer." + s.Machine));
			var ninfo = Info(s, t);
			foreach (var b in Behaviours(s)) b?.OnStateEnter(this, ninfo, 0);
			if (t == 0f) FireEvents(s, -1f, 0f);
		}

		State PickTransition()
		{
			foreach (var tr in m_Controller.m_Transitions)
			{
				if (tr.AtEnd || (tr.From != null && tr.From != m_State) || (tr.From == null && tr.To == m_State)) continue;
				if (!Holds(tr)) continue;
				return tr.To;
			}
			// A trigger named like a state enters it, unless the host gave the transitions that take it there
			// (then it waits for one of them, e.g. at the end of the state it was set in).
			foreach (int trig in m_Triggers.ToArray())
			{
				// Unity has no such rule: a trigger that no transition consumes just stays set
				// until ResetTrigger clears it.
				State s = m_Controller.FindState(trig);
				if (s == null || m_Controller.m_Transitions.Exists(tr => tr.To == s && tr.Param == trig)) continue;
				m_Triggers.Remove(trig);
				if (s != m_State) return s;
			}
			return null;
		}

		// A transition's condition (none: always); a trigger that it takes is consumed.
		bool Holds(RuntimeAnimatorController.Transition tr)
		{
			// Each condition is one test here: a trigger is set, a bool or int equals the value,
			// or a float is above it. Unity conditions also offer less-than and not-equal.
			if (tr.Param == 0) return true;
			bool ok;
			if (tr.Value == null) ok = m_Triggers.Contains(tr.Param);
			else if (tr.Value is bool bv) ok = GetBool(tr.Param) == bv;
			else if (tr.Value is int iv) ok = GetInteger(tr.Param) == iv;
			else ok = GetFloat(tr.Param) > Convert.ToSingle(tr.Value);
			if (ok && tr.Value == null) m_Triggers.Remove(tr.Param);
			return ok;
		}

		void FireEvents(State s, float from, float to)
		{
			foreach (var e in s.Events)
			{
				if (s.Loop)
				{
					for (float k = Mathf.Floor(Math.Max(from, 0f)); k <= to; k++)
					{
						float at = k + e.t;
						if (at > from && at <= to) Fire(e.method, e.arg);
					}
				}
				else if (e.t > from && e.t <= to) Fire(e.method, e.arg);
			}
		}
		/// <summary>
		/// A missing receiver is ignored silently, whereas Unity logs an error for an animation
		/// event that no script on the object receives.
		/// </summary>
		void Fire(string method, object arg) { gameObject.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver); }

		internal override void Internal_FrameUpdate()
		{
			if (m_Controller == null) return;
			m_DeltaPosition = Vector3.zero;
			m_DeltaRotation = Quaternion.identity;
			if (m_State == null)
			{
				State first = m_Pending ?? DefaultState();
				if (first == null) return;
				float t0 = m_Pending != null ? m_PendingTime : 0f;
				m_Pending = null;
				Enter(first, t0);
			}
			else if (m_Pending != null)
			{
				State p = m_Pending;
				m_Pending = null;
				Enter(p, m_PendingTime);
			}
			else
			{
				State next = PickTransition();
				if (next != null) Enter(next, 0f);
			}

			State s = m_State;
			float dt = Time.deltaTime * m_Speed;
			float prev = m_Time;
			if (dt != 0f) m_Time += s.Length > 0f ? dt / s.Length : 1f;
			FireEvents(s, prev, m_Time);
			if (m_State != s) return;
			var info = Info(s, m_Time);
			foreach (var b in Behaviours(s)) b?.OnStateUpdate(this, info, 0);

			if (s.HasRootMotion && dt != 0f)
			{
				// Root motion is the state's fixed velocity and angular velocity times the seconds
				// played, counted only up to the end for a non-looping state. It is not read from
				// the clip's curves as in Unity.
				float sec = s.Loop ? dt : (Mathf.Min(m_Time, 1f) - Mathf.Min(prev, 1f)) * s.Length;
				m_DeltaPosition = transform.rotation * (s.RootVelocity * sec);
				m_DeltaRotation = Quaternion.Euler(s.RootAngularVelocity * sec);
			}
			bool handled = GameObject.Internal_Invoke(gameObject, "OnAnimatorMove", null);
			if (!handled && m_ApplyRootMotion)
			{
				transform.position += m_DeltaPosition;
				transform.rotation = transform.rotation * m_DeltaRotation;
			}
			foreach (var b in Behaviours(s)) b?.OnStateMove(this, info, 0);

			// A finished state that does not loop leaves by its exit transition, or to the default state.
			if (!s.Loop && !s.HoldAtEnd && prev < 1f && m_Time >= 1f && m_Pending == null && m_State == s)
			{
				State target = null;
				foreach (var tr in m_Controller.m_Transitions)
					if (tr.AtEnd && tr.From == s && Holds(tr)) { target = tr.To; break; }
				// Unity stays in a finished state that has no transition out, holding its last
				// pose. This stub falls back to the default state instead.
				target = target ?? DefaultState();
				if (target != null && target != s) Enter(target, 0f);
			}
		}
	}
}
