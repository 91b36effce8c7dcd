// Stands in for the Unity engine: GameObject (components, active state, tag, layer, Find, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// GameObject keeps its components and its active flag, and it finds objects and components
	/// through Engine's shared object list and the transform tree. A change of active state or a
	/// new component goes to Engine so that scripts get their lifecycle calls. Messages are sent
	/// through Engine.SendMessageTo.
	/// </summary>
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroy;
		internal bool m_Asset;
		internal string m_Scene;
		Transform m_Transform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			m_Name = name;
			m_Scene = Engine.s_BuildingScene ?? Engine.s_ActiveScene;
			Engine.s_Objects.Add(this);
			m_Transform = (Transform)Engine.CreateComponent(this, typeof(Transform));
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get { return ActiveChain(false); }
		}

		/// <summary>Active through its parents; a prefab (Engine.Prefab) is never active in the scene, but its own tree can be searched.</summary>
		internal bool ActiveChain(bool inPrefab)
		{
			if (m_Destroyed || !m_ActiveSelf)
			{
				return false;
			}
			Transform p = m_Transform.m_Parent;
			return (object)p == null ? inPrefab || !m_Asset : p.m_GameObject.ActiveChain(inPrefab);
		}

		public void SetActive(bool value)
		{
			if (value == m_ActiveSelf || m_Destroyed)
			{
				return;
			}
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			Engine.HierarchyActiveChanged(this, was);
		}

		public bool CompareTag(string tag)
		{
			// A tag that is not defined simply compares false in this stub, whereas Unity reports
			// an error for such a tag.
			return this.tag == tag;
		}

		/// <summary>An active object by name, or by a path such as "a/b" ("/a/b" from a root).</summary>
		public static GameObject Find(string name)
		{
			string first = name;
			string rest = null;
			bool rootOnly = name.StartsWith("/");
			if (rootOnly)
			{
				name = name.Substring(1);
				first = name;
			}
			int slash = name.IndexOf('/');
			if (slash >= 0)
			{
				first = name.Substring(0, slash);
				rest = name.Substring(slash + 1);
			}
			List<GameObject> all = Engine.s_Objects;
			for (int i = 0; i < all.Count; i++)
			{
				GameObject go = all[i];
				if (go.m_Name != first || !go.activeInHierarchy || (rootOnly && (object)go.m_Transform.m_Parent != null))
				{
					continue;
				}
				if (rest == null)
				{
					return go;
				}
				Transform t = go.m_Transform.Find(rest);
				if ((object)t != null && t.gameObject.activeInHierarchy)
				{
					return t.gameObject;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] found = FindGameObjectsWithTag(tag);
			return found.Length > 0 ? found[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array in this stub, whereas Unity throws a
			// UnityException for it.
			return Engine.s_Objects.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = Engine.CreateComponent(this, componentType);
			if (activeInHierarchy)
			{
				Engine.Activate(c);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (c is T)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component GetComponent(string type)
		{
			return m_Components.Find(c => c.GetType().Name == type || c.GetType().FullName == type);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(list, false, false);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(list, true, includeInactive);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			T[] all = GetComponentsInParent<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				if (includeInactive || t.m_GameObject.ActiveChain(true))
				{
					t.m_GameObject.Collect(list, false, true);
				}
			}
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool children, bool includeInactive)
		{
			if (!includeInactive && !ActiveChain(true))
			{
				return;
			}
			foreach (Component c in m_Components)
			{
				if (c is T)
				{
					list.Add((T)(object)c);
				}
			}
			if (children)
			{
				foreach (Transform child in m_Transform.m_Children)
				{
					child.m_GameObject.Collect(list, true, includeInactive);
				}
			}
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Engine.SendMessageTo(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		/// <summary>Sends to this object and its children that are active.</summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			List<GameObject> targets = new List<GameObject>();
			foreach (Transform t in m_Transform.GetComponentsInChildren<Transform>())
			{
				targets.Add(t.m_GameObject);
			}
			bool received = false;
			foreach (GameObject go in targets)
			{
				received |= Engine.SendMessageTo(go, methodName, parameter);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}
	}
}
