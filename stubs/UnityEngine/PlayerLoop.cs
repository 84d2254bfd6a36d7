// Stand-in for the Unity player: the frame loop in simulated game time, the lifecycle messages,
// Destroy at the end of the frame, and the scenes that the start registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get { return PlayerLoop.FrameTime * timeScale; } }
		public static float fixedDeltaTime = PlayerLoop.FrameTime;
		public static float timeScale = 1f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - PlayerLoop.s_LevelLoadTime; } }
	}

	public static class PlayerLoop
	{
		public const float FrameTime = 1f / 60f;

		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<(Object obj, float time)> s_ToDestroy = new List<(Object, float)>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static string s_PendingScene;
		internal static bool s_Building;
		static readonly List<MonoBehaviour> s_PendingWake = new List<MonoBehaviour>();
		internal static float s_LevelLoadTime;

		public static string loadedLevelName { get; private set; }
		public static bool quitRequested { get; internal set; }

		/// <summary>Registers what a scene file held: a builder that makes its objects.</summary>
		public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

		/// <summary>Ends the current scene's objects and builds the named scene.</summary>
		public static void LoadScene(string name)
		{
			if (!s_Scenes.TryGetValue(name, out Action build)) throw new ArgumentException("scene not registered: " + name);
			foreach (GameObject go in GameObject.s_All.ToArray())
				if (go.transform.m_Parent == null && !go.m_DontDestroy) DestroyNow(go);
			loadedLevelName = name;
			s_LevelLoadTime = Time.time;
			s_Building = true;
			try
			{
				build();
			}
			finally
			{
				s_Building = false;
			}
			// as in a loaded scene: every field is set before the first Awake
			MonoBehaviour[] wake = s_PendingWake.ToArray();
			s_PendingWake.Clear();
			foreach (MonoBehaviour b in wake)
				if (!b.m_Destroyed && b.gameObject.activeInHierarchy) Wake(b);
		}

		internal static void RequestScene(string name) { s_PendingScene = name; }

		/// <summary>Destroys every object and forgets the scene, as a fresh player start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_All.ToArray()) DestroyNow(go);
			GameObject.s_All.Clear();
			s_Behaviours.Clear();
			s_ToDestroy.Clear();
			s_PendingScene = null;
			quitRequested = false;
			Time.timeScale = 1f;
		}

		/// <summary>Makes Input.GetKeyDown(key) true for the next frame.</summary>
		public static void PressKey(KeyCode key)
		{
			Input.s_Key = key;
			Input.s_KeyFrame = Time.frameCount + 1;
		}

		/// <summary>The objects at the top of the hierarchy, active or not.</summary>
		public static GameObject[] RootObjects()
		{
			return GameObject.s_All.FindAll(go => go.transform.m_Parent == null && !go.m_Destroyed).ToArray();
		}

		/// <summary>Runs one frame.</summary>
		public static void Frame()
		{
			// a request takes no game time: it ends before the next frame, so runs repeat
			WWW.WaitAll();
			Time.frameCount++;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup = Time.frameCount * FrameTime;
			MonoBehaviour[] list = s_Behaviours.ToArray();
			foreach (MonoBehaviour b in list)
				if (IsRunning(b) && !b.m_Started) { b.m_Started = true; Call(b, "Start"); }
			foreach (MonoBehaviour b in list) if (IsRunning(b) && b.m_Started) Call(b, "Update");
			foreach (MonoBehaviour b in list) if (IsRunning(b) && b.m_Started) Call(b, "LateUpdate");
			foreach (MonoBehaviour b in list) if (IsRunning(b) && b.m_Started) Call(b, "FixedUpdate");
			foreach (MonoBehaviour b in list)
			{
				if (b.m_Destroyed || !b.gameObject.activeInHierarchy) continue;
				foreach (Coroutine c in b.m_Coroutines.ToArray())
					if (!c.m_Done && c.Ready()) c.Step();
				b.m_Coroutines.RemoveAll(c => c.m_Done);
			}
			foreach (MonoBehaviour b in list)
			{
				if (b.m_Destroyed) continue;
				foreach (MonoBehaviour.InvokeTimer t in b.m_Invokes.ToArray())
				{
					if (t.time > Time.time || !b.m_Invokes.Contains(t)) continue;
					if (t.repeat > 0f) t.time += t.repeat; else b.m_Invokes.Remove(t);
					MethodInfo m = Messages.Find(b.GetType(), t.method);
					if (m != null) Messages.Call(b, m, null);
					else Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + t.method + " couldn't be called.");
				}
			}
			foreach (var d in s_ToDestroy.ToArray())
				if (d.time <= Time.time) { s_ToDestroy.Remove(d); DestroyNow(d.obj); }
			if (s_PendingScene != null)
			{
				string scene = s_PendingScene;
				s_PendingScene = null;
				LoadScene(scene);
			}
		}

		// the player's clock counts frames of 1/60 s, whatever Time.timeScale makes of game time (0 while paused)

		/// <summary>Runs frames for that many seconds of the player's clock.</summary>
		public static void Run(float seconds)
		{
			for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0; i--) Frame();
		}

		/// <summary>Runs frames until one second (or the given time) of the player's clock has passed with no WWW
		/// started and no Invoke waiting, within ten minutes, or until the given check holds.</summary>
		public static void RunUntilIdle(float seconds = 1f, Func<bool> until = null)
		{
			int frames = Mathf.RoundToInt(seconds / FrameTime);
			for (int idle = 0, limit = 36000; idle < frames && limit > 0 && (until == null || !until()); limit--)
			{
				int started = WWW.s_Started;
				Frame();
				idle = WWW.s_Started != started || s_Behaviours.Exists(b => b.m_Invokes.Exists(i => i.repeat <= 0f)) ? 0 : idle + 1;
			}
		}

		static bool IsRunning(MonoBehaviour b)
		{
			return !b.m_Destroyed && b.m_Enabled && b.m_Awoken && b.gameObject.activeInHierarchy;
		}

		internal static void Call(MonoBehaviour b, string message)
		{
			MethodInfo m = Messages.Find(b.GetType(), message);
			if (m == null || m.GetParameters().Length != 0) return;
			object r = Messages.Call(b, m, null);
			if (r is IEnumerator e) b.StartCoroutine(e);
		}

		internal static void ComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour b)) return;
			s_Behaviours.Add(b);
			if (s_Building) s_PendingWake.Add(b);
			else if (b.gameObject.activeInHierarchy) Wake(b);
		}

		static void Wake(MonoBehaviour b)
		{
			if (!b.m_Awoken)
			{
				b.m_Awoken = true;
				Call(b, "Awake");
			}
			if (b.m_Enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		internal static void EnabledChanged(Behaviour c)
		{
			if (!(c is MonoBehaviour b) || !b.m_Awoken || !b.gameObject.activeInHierarchy) return;
			Call(b, b.m_Enabled ? "OnEnable" : "OnDisable");
		}

		// the object's active-in-hierarchy state has turned to 'active': run the messages down the tree
		internal static void ActivationChanged(GameObject go, bool active)
		{
			// a child that a message below switches on has had its own messages
			Transform[] children = go.transform.m_Children.FindAll(t => t.gameObject.m_ActiveSelf).ToArray();
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour b) || b.m_Destroyed) continue;
				if (active) { if (!s_Building) Wake(b); }
				else if (b.m_Awoken)
				{
					if (b.m_Enabled) Call(b, "OnDisable");
					b.StopAllCoroutines();
				}
			}
			foreach (Transform child in children)
				if (child.gameObject.m_ActiveSelf) ActivationChanged(child.gameObject, active);
		}

		internal static void ScheduleDestroy(Object obj, float time)
		{
			s_ToDestroy.Add((obj, time));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
				bool wasActive = go.activeInHierarchy;
				foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c, wasActive);
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				go.m_Destroyed = true;
				GameObject.s_All.Remove(go);
			}
			else if (obj is Component c)
			{
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				DestroyComponent(c, c.gameObject.activeInHierarchy);
				c.gameObject.m_Components.Remove(c);
			}
			else
			{
				obj.m_Destroyed = true;
				obj.OnEngineDestroy();
			}
		}

		static void DestroyComponent(Component c, bool active)
		{
			if (c is MonoBehaviour b)
			{
				if (active && b.m_Awoken && b.m_Enabled) Call(b, "OnDisable");
				if (b.m_Awoken) Call(b, "OnDestroy");
				b.StopAllCoroutines();
				b.m_Invokes.Clear();
				s_Behaviours.Remove(b);
			}
			c.m_Destroyed = true;
		}
	}
}
