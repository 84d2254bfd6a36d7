// Stand-in for the Unity engine (UnityEngine.dll): objects, game objects and components.
// Plain: it holds data and runs the scripts' lifecycle; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextID = 1;
		readonly int m_InstanceID = s_NextID++;
		internal bool m_Destroyed;
		internal bool m_DontDestroy;

		string m_Name;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		public int GetInstanceID() { return m_InstanceID; }

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object o) { return o is Object u ? this == u : o == null && IsNull(this); }

		public override int GetHashCode() { return m_InstanceID; }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			PlayerLoop.ScheduleDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) PlayerLoop.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Here a child, or a component on it, marks its whole root hierarchy to survive scene
			// loads. Unity applies DontDestroyOnLoad only to root game objects or their components
			// and warns about a child instead.
			if (go != null) go.transform.root.gameObject.m_DontDestroy = true;
			else if (target != null) target.m_DontDestroy = true;
		}

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = Cloner.Clone(original, null);
			Transform t = clone is GameObject g ? g.transform : (clone as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return clone;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		/// <summary>
		/// Only components of active game objects are searched, so asking for GameObject gives null
		/// here, unlike Unity, which can return a GameObject.
		/// </summary>
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in GameObject.s_All)
				if (go.activeInHierarchy)
					foreach (Component c in go.m_Components)
						if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		internal virtual void OnEngineDestroy() { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		// built by a scene table or as a placeholder: GetComponent adds what the scene would have held
		internal bool m_SceneObject;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_SceneObject = PlayerLoop.s_Building;
			s_All.Add(this);
			m_Components.Add(new Transform { m_GameObject = this });
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return (Transform)m_Components[0]; } }

		public GameObject gameObject { get { return this; } }

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public Camera camera { get { return GetComponent<Camera>(); } }

		public Collider collider { get { return GetComponent<Collider>(); } }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.m_Parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return !m_Destroyed;
			}
		}

		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool parentActive = transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy;
			m_ActiveSelf = value;
			if (parentActive) PlayerLoop.ActivationChanged(this, value);
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (Transform t in transform.m_Children.ToArray()) t.gameObject.SetActiveRecursively(state);
			SetActive(state);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) { return AddComponent(type, m_SceneObject && PlayerLoop.s_Building); }

		internal Component AddComponent(Type type, bool fill)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (fill) Placeholders.Fill(c);
			PlayerLoop.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			// On a scene object, a missing component of a concrete type is created, filled and
			// returned here. Unity returns null instead.
			if (m_SceneObject && !type.IsAbstract && type != typeof(Component) && type != typeof(MonoBehaviour) && type != typeof(Behaviour))
				return AddComponent(type, true);
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (c.GetType().Name == type && !c.m_Destroyed) return c;
			return null;
		}

		internal Component FindComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			return null;
		}

		public T[] GetComponents<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach (Component c in m_Components)
				if (c is T t && !c.m_Destroyed) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T found = (T)FindInChildren(typeof(T));
			// When nothing is found in the active tree of a scene object, this falls back to
			// GetComponent, which adds the component on this object. Unity returns null.
			if (found == null && m_SceneObject) return GetComponent<T>();
			return found;
		}

		internal Component FindInChildren(Type type)
		{
			if (!activeInHierarchy) return null;
			Component c = FindComponent(type);
			if (c != null) return c;
			foreach (Transform child in transform.m_Children)
			{
				c = child.gameObject.FindInChildren(type);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive) where T : Component
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in m_Components)
				if (c is T t && !c.m_Destroyed) list.Add(t);
			foreach (Transform child in transform.m_Children)
				child.gameObject.CollectInChildren(list, includeInactive);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogWarning("SendMessage " + methodName + " has no receiver! (" + name + ")");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.DontRequireReceiver); }

		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			// The options are ignored and a missing receiver is never reported here. Unity logs an
			// error for it under RequireReceiver, which is also Unity's default rather than
			// DontRequireReceiver.
			Messages.Send(this, methodName, parameter);
			foreach (Transform child in transform.m_Children.ToArray())
				child.gameObject.BroadcastMessage(methodName, parameter, options);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in s_All.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (name.Contains("/") ? go.transform.GetPath().EndsWith(name.TrimStart('/')) : go.name == name) return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			// An undefined tag just gives null here, unlike Unity, which throws a UnityException
			// for a tag that is not defined.
			foreach (GameObject go in s_All)
				if (go.activeInHierarchy && go.tag == tag) return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }

		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

		public Transform transform { get { return m_GameObject.transform; } }

		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public Camera camera { get { return GetComponent<Camera>(); } }

		public Collider collider { get { return GetComponent<Collider>(); } }

		public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }

		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }

		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }

		public T[] GetComponents<T>() where T : Component { return m_GameObject.GetComponents<T>(); }

		public T GetComponentInChildren<T>() where T : Component { return m_GameObject.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() where T : Component { return m_GameObject.GetComponentsInChildren<T>(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }

		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }

		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }

		public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }

		public void BroadcastMessage(string methodName, object parameter) { m_GameObject.BroadcastMessage(methodName, parameter); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }

		public bool CompareTag(string tag) { return m_GameObject.tag == tag; }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				PlayerLoop.EnabledChanged(this);
			}
		}
	}

	// Calls methods by name, as Unity's messages do (public or not, with the optional argument).
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type type, string name)
		{
			if (s_Cache.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
				if (found != null) break;
			}
			s_Cache[(type, name)] = found;
			return found;
		}

		internal static object Call(Component target, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { Convert(arg, ps[0].ParameterType) };
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static object Convert(object arg, Type type)
		{
			if (arg == null || type.IsInstanceOfType(arg)) return arg;
			try { return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture); }
			catch (Exception) { return arg; }
		}

		internal static bool Send(GameObject go, string name, object arg)
		{
			if (!go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
				MethodInfo m = Find(c.GetType(), name);
				if (m == null) continue;
				received = true;
				object r = Call(c, m, arg);
				if (r is IEnumerator e) ((MonoBehaviour)c).StartCoroutine(e);
			}
			return received;
		}
	}
}
