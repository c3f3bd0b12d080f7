// Stand-in for the engine's UnityEvent: runtime listeners plus persistent calls that the editor would save (set by the host).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	// One call the editor's event list would hold: a target, a method name, and either a fixed argument or the event's own arguments.
	[Serializable]
	public class PersistentCall
	{
		[SerializeField] internal Object m_Target;
		[SerializeField] internal string m_MethodName;
		[SerializeField] internal object m_Argument;
		[SerializeField] internal bool m_HasArgument;

		internal void Invoke(object[] eventArgs)
		{
			// The engine skips calls whose target is gone.
			if (m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
			object[] args = m_HasArgument ? new[] { m_Argument } : eventArgs;
			MethodInfo method = Find(m_Target.GetType(), args) ?? (m_HasArgument ? null : Find(m_Target.GetType(), new object[0]));
			if (method == null)
				throw new MissingMethodException(m_Target.GetType().Name, m_MethodName);
			ParameterInfo[] ps = method.GetParameters();
			object[] callArgs = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
				callArgs[i] = Convert(args[i], ps[i].ParameterType);
			try { method.Invoke(m_Target, callArgs); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}

		MethodInfo Find(Type type, object[] args)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = type; t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
				{
					if (m.Name != m_MethodName) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == args.Length && ps.Select((p, i) => Fits(args[i], p.ParameterType)).All(b => b)) return m;
				}
			return null;
		}

		static bool Fits(object arg, Type type)
		{
			if (arg == null) return !type.IsValueType;
			return type.IsInstanceOfType(arg) || (type.IsPrimitive && arg.GetType().IsPrimitive) || (type.IsEnum && arg is int);
		}

		static object Convert(object arg, Type type)
		{
			if (arg == null || type.IsInstanceOfType(arg)) return arg;
			if (type.IsEnum) return Enum.ToObject(type, arg);
			return System.Convert.ChangeType(arg, type);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] List<Delegate> m_Listeners = new List<Delegate>();

		// As the editor's event list does: call `method` on `target` with the event's own arguments (or none).
		public void AddPersistentListener(Object target, string method)
		{
			m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = method });
		}

		// As the editor's event list does: call `method` on `target` with a fixed argument (bool, int, float, string or Object).
		public void AddPersistentListener(Object target, string method, object argument)
		{
			m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = method, m_Argument = argument, m_HasArgument = true });
		}


		// Removes runtime listeners only, as the engine does.

		protected void AddDelegate(Delegate d) { if (d != null) m_Listeners.Add(d); }

		// Persistent calls first, then runtime listeners, on a snapshot so listeners may change the list.
		protected void InvokeAll(object[] args, Action<Delegate> callRuntime)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(args);
			foreach (Delegate d in m_Listeners.ToArray()) callRuntime(d);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddDelegate(call); }
		public void Invoke() { InvokeAll(new object[0], d => ((UnityAction)d)()); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
		public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
	}
}
