// Stand-in for the Unity engine (UnityEngine.dll): Instantiate, and the blank placeholders that stand
// for what a scene or prefab file held (see DESIGN.md, "The engine stand-in").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Copies an object for Instantiate. For a GameObject it clones the whole tree, then copies the
	/// serialized fields, pointing references within the tree at the copies.
	/// </summary>
	internal static class Cloner
	{
		// the fields Unity serializes: public or [SerializeField], not static, not [NonSerialized]
		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
						yield return f;
		}

		internal static Object Clone(Object original, Transform parent)
		{
			if (original is GameObject go)
			{
				Dictionary<Object, Object> map = new Dictionary<Object, Object>();
				GameObject clone = CloneTree(go, map);
				clone.name = go.name + "(Clone)";
				// The clone is made active here even when the original is inactive. Unity's
				// Instantiate keeps the original's active state instead.
				clone.m_ActiveSelf = true;
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
				if (parent != null) clone.transform.parent = parent;
				Wake(clone);
				return clone;
			}
			if (original is Component comp) return ((GameObject)Clone(comp.gameObject, parent)).GetComponent(comp.GetType());
			if (original is Texture2D tex)
			{
				Texture2D t = new Texture2D(tex.width, tex.height);
				t.SetPixels(tex.GetPixels());
				t.name = tex.name;
				return t;
			}
			// Any other kind of object comes back as the original itself. Unity's Instantiate
			// returns a new copy instead.
			return original;
		}

		static GameObject CloneTree(GameObject go, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(go.name) { tag = go.tag, layer = go.layer };
			clone.m_ActiveSelf = go.m_ActiveSelf;
			clone.m_SceneObject = go.m_SceneObject;
			map[go] = clone;
			map[go.transform] = clone.transform;
			foreach (Component c in go.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = clone;
				if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
				clone.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in go.transform.m_Children)
			{
				if (child.m_Destroyed) continue;
				GameObject childClone = CloneTree(child.gameObject, map);
				childClone.transform.m_Parent = clone.transform;
				clone.transform.m_Children.Add(childClone.transform);
			}
			return clone;
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o) return o != null && map.TryGetValue(o, out Object m) ? m : value;
			if (value is Array a)
			{
				Array copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, Remap(f.GetValue(from), map));
		}

		static void Wake(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray()) PlayerLoop.ComponentAdded(c);
			foreach (Transform child in go.transform.m_Children.ToArray()) Wake(child.gameObject);
		}
	}

	/// <summary>
	/// A reference field left unset in a Unity scene stays null. This stub instead gives each such
	/// field a new blank object.
	/// </summary>
	internal static class Placeholders
	{
		const int MaxDepth = 4;
		static int s_Depth;

		// gives each unset serialized field of a scene component a blank stand-in
		internal static void Fill(Component c)
		{
			if (s_Depth >= MaxDepth) return;
			s_Depth++;
			try
			{
				foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
				{
					if (f.GetValue(c) != null || f.IsDefined(typeof(HideInInspector), false)) continue;
					Type t = f.FieldType;
					if (t == typeof(GameObject))
						f.SetValue(c, Child(c, f.Name, false));
					else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour))
					{
						GameObject child = Child(c, f.Name, true);
						f.SetValue(c, t == typeof(Transform) ? child.transform : child.AddComponent(t, true));
					}
					else if (t == typeof(Texture) || t == typeof(Texture2D))
						f.SetValue(c, new Texture2D(4, 4) { name = f.Name });
					else if (t == typeof(AudioClip))
						f.SetValue(c, AudioClip.New(f.Name, 0f));
					else if (t == typeof(Material))
						f.SetValue(c, new Material { name = f.Name });
					else if (t == typeof(string))
						f.SetValue(c, string.Empty);
					else if (t.IsArray)
						f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(c, Activator.CreateInstance(t));
					// a [Serializable] class of the game's own, which Unity always makes
					else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == c.GetType().Assembly)
						f.SetValue(c, Activator.CreateInstance(t));
				}
			}
			finally
			{
				s_Depth--;
			}
		}

		static GameObject Child(Component owner, string name, bool active)
		{
			GameObject go = new GameObject(name);
			go.m_SceneObject = true;
			go.m_ActiveSelf = active;
			go.transform.m_Parent = owner.transform;
			owner.transform.m_Children.Add(go.transform);
			return go;
		}
	}
}
