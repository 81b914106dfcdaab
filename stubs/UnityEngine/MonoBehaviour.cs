// Stand-in for Unity's MonoBehaviour (engine not rebuilt): coroutines, Invoke and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public class WaitForEndOfFrame : YieldInstruction { }
	public class WaitForFixedUpdate : YieldInstruction { }

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal float wakeTime;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<Coroutine> coroutines = new List<Coroutine>();
		internal List<InvokeCall> invokes = new List<InvokeCall>();
		internal class InvokeCall { public string method; public float time, rate; }

		/// <summary>
		/// Starts false here, unlike Unity, where useGUILayout is true by default.
		/// </summary>
		public bool useGUILayout { get; set; }

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { owner = this };
			co.stack.Push(routine);
			coroutines.Add(co);
			Host.Step(co);
			return co;
		}
		public Coroutine StartCoroutine(string method) { return StartCoroutine(method, null); }
		public Coroutine StartCoroutine(string method, object value)
		{
			var m = Host.Find(GetType(), method);
			return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
		}
		public void StopCoroutine(Coroutine co) { if (co != null) { co.done = true; coroutines.Remove(co); } }
		public void StopCoroutine(IEnumerator routine) { foreach (var co in coroutines.ToArray()) if (co.stack.Contains(routine)) StopCoroutine(co); }
		public void StopCoroutine(string method) { foreach (var co in coroutines.ToArray()) if (co.stack.ToArray()[co.stack.Count - 1].GetType().Name.Contains("<" + method + ">")) StopCoroutine(co); }
		public void StopAllCoroutines() { foreach (var co in coroutines.ToArray()) StopCoroutine(co); }

		public void Invoke(string method, float time) { invokes.Add(new InvokeCall { method = method, time = Time.time + time, rate = -1 }); }
		public void InvokeRepeating(string method, float time, float rate) { invokes.Add(new InvokeCall { method = method, time = Time.time + time, rate = rate }); }
		public void CancelInvoke() { invokes.Clear(); }
		public void CancelInvoke(string method) { invokes.RemoveAll(i => i.method == method); }
		public bool IsInvoking(string method) { return invokes.Exists(i => i.method == method); }
		public bool IsInvoking() { return invokes.Count > 0; }
	}
}
