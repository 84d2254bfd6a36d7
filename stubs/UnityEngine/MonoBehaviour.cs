// Stand-in for the Unity engine (UnityEngine.dll): MonoBehaviour, coroutines and Invoke timers.
// Coroutines run in game time (PlayerLoop), never the wall clock.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator m_Routine;
		internal MonoBehaviour m_Owner;
		internal string m_Method;
		internal bool m_Done;
		// what the routine waits for, and when a time or frame wait ends
		internal object m_Wait;
		internal float m_ResumeTime;
		internal int m_ResumeFrame;

		internal bool Ready()
		{
			switch (m_Wait)
			{
				case Coroutine c: return c.m_Done;
				case WWW w: return w.isDone;
				case WaitForSeconds _: return Time.time >= m_ResumeTime;
				// Anything else yielded (null, WaitForFixedUpdate and WaitForEndOfFrame alike)
				// resumes at the next frame's coroutine pass in this stub. Unity instead resumes
				// WaitForEndOfFrame at the end of the same frame and WaitForFixedUpdate after the
				// physics step.
				default: return Time.frameCount >= m_ResumeFrame;
			}
		}

		// runs the routine to its next yield; false when it has ended
		internal void Step()
		{
			bool more;
			try
			{
				more = m_Routine.MoveNext();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more) { m_Done = true; return; }
			m_Wait = m_Routine.Current;
			m_ResumeFrame = Time.frameCount + 1;
			if (m_Wait is WaitForSeconds s) m_ResumeTime = Time.time + s.m_Seconds;
			else if (m_Wait is IEnumerator nested) m_Wait = m_Owner.StartCoroutine(nested);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
		internal readonly List<InvokeTimer> m_Invokes = new List<InvokeTimer>();

		internal sealed class InvokeTimer
		{
			public string method;
			public float time;
			public float repeat;
		}

		public bool useGUILayout = true;

		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

		Coroutine StartCoroutine(IEnumerator routine, string method)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Routine = routine, m_Owner = this, m_Method = method };
			m_Coroutines.Add(c);
			c.Step();
			return c;
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName);
			if (m == null || (m.GetParameters().Length == 1 && value == null) || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine((IEnumerator)Messages.Call(this, m, value), methodName);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in m_Coroutines)
				if (c.m_Method == methodName) c.m_Done = true;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_Coroutines)
				if (c.m_Routine == routine) c.m_Done = true;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.m_Done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_Coroutines) c.m_Done = true;
			m_Coroutines.Clear();
		}

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			m_Invokes.Add(new InvokeTimer { method = methodName, time = Time.time + time, repeat = repeatRate });
		}

		public void CancelInvoke() { m_Invokes.Clear(); }

		public void CancelInvoke(string methodName) { m_Invokes.RemoveAll(i => i.method == methodName); }

		public bool IsInvoking(string methodName) { return m_Invokes.Exists(i => i.method == methodName); }

		public bool IsInvoking() { return m_Invokes.Count > 0; }

		public static void print(object message) { Debug.Log(message); }
	}
}
