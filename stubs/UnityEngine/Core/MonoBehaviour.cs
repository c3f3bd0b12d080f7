// Stand-in for the engine's MonoBehaviour: script base class with coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Started;
		internal List<Coroutine> m_Coroutines = new List<Coroutine>();


		public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutineNamed(routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = EngineHost.FindMessage(GetType(), methodName, value);
			if (m == null) { EngineHost.Print("Error: Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var e = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
			return e == null ? null : StartCoroutineNamed(e, methodName);
		}
		Coroutine StartCoroutineNamed(IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				EngineHost.Print("Error: Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine, methodName);
			m_Coroutines.Add(co);
			EngineHost.StartCoroutine(co);
			return co;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (var c in m_Coroutines.ToArray()) if (c.m_Root == routine) c.Stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) routine.Stop(); }
		public void StopCoroutine(string methodName) { foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToArray()) c.Stop(); }

		/// <summary>
		/// Only the one-shot Invoke exists here; Unity's MonoBehaviour also has InvokeRepeating and
		/// IsInvoking, which this class does not define.
		/// </summary>
		public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);
		public void CancelInvoke() => EngineHost.CancelInvoke(this, null);
		public void CancelInvoke(string methodName) => EngineHost.CancelInvoke(this, methodName);
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done, m_EndOfFrame;
		internal int m_YieldFrame;
		internal float m_WaitTime = float.NegativeInfinity;
		internal Coroutine m_WaitCoroutine;
		internal AsyncOperation m_WaitOperation;

		internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
		{
			m_Owner = owner; m_Root = root; m_MethodName = methodName;
			m_Stack.Push(root);
		}
		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
			m_Owner.m_Coroutines.Remove(this);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;
		internal float m_Progress;
		public bool isDone => m_Done;
		public float progress => m_Progress;
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>
		/// A handler added after Complete has run is never called in this stub, unlike Unity, where
		/// adding to completed on a finished operation calls the handler at once.
		/// </summary>
		public event Action<AsyncOperation> completed;
		internal void Complete() { m_Done = true; m_Progress = 1f; completed?.Invoke(this); }
	}
}
