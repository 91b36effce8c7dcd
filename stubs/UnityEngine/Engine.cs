// Stands in for the Unity engine: the frame loop and the host-facing API.
// The host calls Engine.Step(deltaTime) once per frame: time advances, network replies and scene loads complete,
// pending Starts run, then FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines and the
// destroy queue, as in Unity's player loop. Engine.Reset() clears everything for a fresh game in the same process;
// Engine.SceneBuilder builds the scenes that SceneManager loads; Engine.Prefab keeps a placeholder prefab out of the
// scene; Engine.QuitRequested is set by Application.Quit, and Engine.Quit sends OnApplicationQuit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Engine keeps the simulated game's state in static lists that the other stub classes write
	/// to, such as the objects, scripts and colliders that GameObject and CreateComponent register.
	/// A destroyed entry is only flagged while a frame runs, and Step sweeps it out at the frame's
	/// end. Pending Starts and queued destroys are drained in loops, so items added while a pass
	/// runs are handled in that same pass. Scene operations queued during a pass wait for the next
	/// frame. ScriptInfo looks up each script type's message methods by reflection once and caches
	/// them.
	/// </summary>
	public static class Engine
	{
		/// <summary>Builds the named scene's objects; set by the host. Null builds an empty scene.</summary>
		public static Action<string> SceneBuilder;

		/// <summary>Set by Application.Quit().</summary>
		public static bool QuitRequested;

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Scripts = new List<MonoBehaviour>();
		internal static string s_ActiveScene = "";
		internal static string s_BuildingScene;
		static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, double>> s_DelayedDestroy = new List<KeyValuePair<Object, double>>();
		static readonly List<SceneOp> s_SceneOps = new List<SceneOp>();

		sealed class SceneOp
		{
			public string name;
			public SceneOpKind kind;
			public AsyncOperation op;
		}

		enum SceneOpKind
		{
			Single,
			Additive,
			Unload
		}

		/// <summary>Runs one frame of deltaTime seconds (unscaled).</summary>
		public static void Step(float deltaTime)
		{
			Time.BeginFrame(deltaTime);
			WebRequests.CompleteAll();
			RunSceneOps();
			RunPendingStarts();
			while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6 && Time.fixedDeltaTime > 0f)
			{
				Time.s_FixedTime += Time.fixedDeltaTime;
				Time.s_InFixed = true;
				CallAll(i => i.FixedUpdate);
				Resume(Coroutine.Wait.Fixed);
				Time.s_InFixed = false;
			}
			RunPendingStarts();
			CallAll(i => i.Update);
			Resume(Coroutine.Wait.Frame);
			CallAll(i => i.LateUpdate);
			// OnGUI runs once per frame here, and Event.current reports a repaint. Unity calls
			// OnGUI at least twice a frame, once for layout and once for repaint, and again for
			// each input event.
			CallAll(i => i.OnGUI);
			GUI.ClearClick();
			Resume(Coroutine.Wait.EndOfFrame);
			ProcessDestroys();
			Input.EndFrame();
			s_Objects.RemoveAll(go => go.m_Destroyed);
			s_Scripts.RemoveAll(mb => mb.m_Destroyed);
			s_Coroutines.RemoveAll(co => co.m_Done);
			Physics.s_Colliders.RemoveAll(c => c.m_Destroyed);
		}

		/// <summary>Destroys every object at once and clears time, scenes, input and the PlayerPrefs cache.</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if ((object)go.transform.m_Parent == null)
				{
					DestroyNow(go);
				}
			}
			s_Objects.Clear();
			s_Scripts.Clear();
			Physics.s_Colliders.Clear();
			s_PendingStart.Clear();
			s_Coroutines.Clear();
			s_DestroyQueue.Clear();
			s_DelayedDestroy.Clear();
			s_SceneOps.Clear();
			s_ActiveScene = "";
			s_BuildingScene = null;
			QuitRequested = false;
			WebRequests.Clear();
			Time.Reset();
			Input.Reset();
			GUI.ClearClick();
			PlayerPrefs.Reset();
			Resources.Reset();
		}

		/// <summary>Makes a root object a prefab asset, as a scene's prefab references are: it stays out of the scene
		/// (no messages, not found, kept across scene loads), and Instantiate makes live copies of it.</summary>
		public static GameObject Prefab(GameObject go)
		{
			bool was = go.activeInHierarchy;
			go.transform.SetParent(null, false);
			go.m_Asset = true;
			go.m_DontDestroy = true;
			HierarchyActiveChanged(go, was);
			return go;
		}

		/// <summary>Sends OnApplicationQuit, as Unity does when the player quits.</summary>
		public static void Quit()
		{
			SendToAll(i => i.OnApplicationQuit, null);
		}

		static void SendToAll(Func<ScriptInfo, MethodInfo> pick, object[] args)
		{
			foreach (MonoBehaviour mb in s_Scripts.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
				{
					Call(mb, pick(mb.m_Info), args);
				}
			}
		}

		// ---- components and their lifecycle ----

		internal static Component CreateComponent(GameObject go, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("Can't add component because '" + type.Name + "' is not a component.");
				return null;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			if (c is Collider)
			{
				Physics.s_Colliders.Add((Collider)c);
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.m_Info = ScriptInfo.Get(type);
				s_Scripts.Add(mb);
			}
			return c;
		}

		internal static object Call(Object target, MethodInfo m, object[] args = null)
		{
			if (m == null)
			{
				return null;
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Awake (once) and OnEnable for a script whose object is active.</summary>
		internal static void Activate(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.m_Destroyed)
			{
				return;
			}
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, mb.m_Info.Awake);
			}
			if (!mb.m_Destroyed && mb.m_Enabled && !mb.m_OnEnableCalled && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_OnEnableCalled = true;
				Call(mb, mb.m_Info.OnEnable);
				QueueStart(mb);
			}
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				Call(mb, mb.m_Info.OnDisable);
			}
		}

		static void QueueStart(MonoBehaviour mb)
		{
			if (!mb.m_Started && !mb.m_StartQueued)
			{
				mb.m_StartQueued = true;
				s_PendingStart.Add(mb);
			}
		}

		static void RunPendingStarts()
		{
			while (s_PendingStart.Count > 0)
			{
				MonoBehaviour[] list = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (MonoBehaviour mb in list)
				{
					mb.m_StartQueued = false;
					if (mb.m_Destroyed || mb.m_Started || !mb.isActiveAndEnabled)
					{
						continue;
					}
					mb.m_Started = true;
					IEnumerator routine = Call(mb, mb.m_Info.Start) as IEnumerator;
					if (routine != null)
					{
						StartCoroutine(mb, routine, null);
					}
				}
			}
		}

		static void CallAll(Func<ScriptInfo, MethodInfo> pick)
		{
			List<MonoBehaviour> list = s_Scripts;
			int n = list.Count;
			for (int i = 0; i < n && i < list.Count; i++)
			{
				MonoBehaviour mb = list[i];
				MethodInfo m = pick(mb.m_Info);
				if (m != null && mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled)
				{
					Call(mb, m);
				}
			}
		}

		/// <summary>Called after a change of activeSelf or parent, with the object's activeInHierarchy before it.</summary>
		internal static void HierarchyActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (was && !now)
			{
				DeactivateTree(go);
			}
			else if (!was && now)
			{
				ActivateTree(go);
			}
		}

		internal static void ActivateTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!go.activeInHierarchy)
				{
					return;
				}
				Activate(c);
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf && go.activeInHierarchy)
				{
					ActivateTree(child.m_GameObject);
				}
			}
		}

		/// <summary>OnDisable for the scripts of a tree that was active, and its coroutines stop.</summary>
		static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					Deactivate(mb);
					mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf)
				{
					DeactivateTree(child.m_GameObject);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.m_Awoken || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
			{
				return;
			}
			if (mb.m_Enabled)
			{
				Activate(mb);
			}
			else
			{
				Deactivate(mb);
			}
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object obj, float t)
		{
			if ((object)obj == null || obj.m_Destroyed)
			{
				return;
			}
			if (t > 0f)
			{
				s_DelayedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
			}
			else if (!obj.m_DestroyQueued)
			{
				obj.m_DestroyQueued = true;
				s_DestroyQueue.Add(obj);
			}
		}

		static void ProcessDestroys()
		{
			for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
			{
				if (Time.s_Time + 1e-5 >= s_DelayedDestroy[i].Value)
				{
					QueueDestroy(s_DelayedDestroy[i].Key, 0f);
					s_DelayedDestroy.RemoveAt(i);
				}
			}
			while (s_DestroyQueue.Count > 0)
			{
				Object[] list = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (Object obj in list)
				{
					DestroyNow(obj);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed || obj.m_Dying)
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			obj.m_Dying = true;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if ((object)go != null)
			{
				if (go.activeInHierarchy)
				{
					DeactivateTree(go);
				}
				List<GameObject> tree = new List<GameObject>();
				CollectTree(go, tree);
				foreach (GameObject g in tree)
				{
					g.m_Dying = true;
					foreach (Component c in g.m_Components.ToArray())
					{
						DestroyScript(c as MonoBehaviour);
					}
				}
				Transform p = go.transform.m_Parent;
				if ((object)p != null)
				{
					p.m_Children.Remove(go.transform);
				}
				foreach (GameObject g in tree)
				{
					g.m_Destroyed = true;
					foreach (Component c in g.m_Components)
					{
						c.m_Destroyed = true;
					}
				}
			}
			else if ((object)comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					Deactivate(mb);
					DestroyScript(mb);
				}
				comp.m_GameObject.m_Components.Remove(comp);
				comp.m_Destroyed = true;
			}
			else
			{
				ScriptableObject so = obj as ScriptableObject;
				if ((object)so != null)
				{
					ScriptInfo info = ScriptInfo.Get(so.GetType());
					Call(so, info.OnDisable);
					Call(so, info.OnDestroy);
				}
				obj.m_Destroyed = true;
			}
		}

		static void DestroyScript(MonoBehaviour mb)
		{
			if (mb != null)
			{
				mb.StopAllCoroutines();
				if (mb.m_Awoken)
				{
					Call(mb, mb.m_Info.OnDestroy);
				}
			}
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.m_Children)
			{
				CollectTree(child.m_GameObject, tree);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			owner.m_Coroutines.Add(co);
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutine(Coroutine co)
		{
			co.m_Done = true;
			co.m_Owner.m_Coroutines.Remove(co);
		}

		/// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested, at once.</summary>
		static void Advance(Coroutine co)
		{
			while (!co.m_Done)
			{
				IEnumerator top = co.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.m_Done)
				{
					return;
				}
				if (!more)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0)
					{
						Finish(co);
						return;
					}
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					co.m_Stack.Push(nested);
					continue;
				}
				co.m_WaitFor = y;
				co.m_WaitFrame = Time.frameCount + 1;
				co.m_Wait = Coroutine.Wait.Frame;
				if (y is WaitForSeconds)
				{
					co.m_Wait = Coroutine.Wait.Seconds;
					co.m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
				}
				else if (y is WaitForFixedUpdate)
				{
					co.m_Wait = Coroutine.Wait.Fixed;
				}
				else if (y is WaitForEndOfFrame)
				{
					co.m_Wait = Coroutine.Wait.EndOfFrame;
				}
				else if (y is Coroutine)
				{
					co.m_Wait = Coroutine.Wait.Routine;
				}
				else if (y is AsyncOperation)
				{
					co.m_Wait = Coroutine.Wait.Operation;
				}
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			StopCoroutine(co);
			foreach (Coroutine waiter in s_Coroutines.ToArray())
			{
				if (!waiter.m_Done && waiter.m_Wait == Coroutine.Wait.Routine && waiter.m_WaitFor == co)
				{
					Advance(waiter);
				}
			}
		}

		/// <summary>Resumes the coroutines waiting at this point of the frame.</summary>
		static void Resume(Coroutine.Wait phase)
		{
			int frame = Time.frameCount;
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done)
				{
					continue;
				}
				bool ready;
				switch (co.m_Wait)
				{
					case Coroutine.Wait.Fixed:
					case Coroutine.Wait.EndOfFrame:
						ready = co.m_Wait == phase;
						break;
					case Coroutine.Wait.Seconds:
						ready = phase == Coroutine.Wait.Frame && frame >= co.m_WaitFrame && Time.s_Time + 1e-5 >= co.m_WaitUntil;
						break;
					case Coroutine.Wait.Routine:
						ready = phase == Coroutine.Wait.Frame && frame >= co.m_WaitFrame && ((Coroutine)co.m_WaitFor).m_Done;
						break;
					case Coroutine.Wait.Operation:
						ready = phase == Coroutine.Wait.Frame && frame >= co.m_WaitFrame && ((AsyncOperation)co.m_WaitFor).isDone;
						break;
					default:
						ready = phase == Coroutine.Wait.Frame && frame >= co.m_WaitFrame;
						break;
				}
				if (ready)
				{
					Advance(co);
				}
			}
		}

		// ---- messages ----

		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
				{
					continue;
				}
				MethodInfo m = ScriptInfo.FindMethod(mb.GetType(), methodName, value);
				if (m == null)
				{
					continue;
				}
				received = true;
				IEnumerator routine = Call(mb, m, ScriptInfo.Args(m, value)) as IEnumerator;
				if (routine != null && go.activeInHierarchy)
				{
					StartCoroutine(mb, routine, null);
				}
			}
			return received;
		}

		// ---- scenes ----

		internal static AsyncOperation QueueScene(string name, bool additive, bool unload)
		{
			SceneOp s = new SceneOp();
			s.name = name;
			s.kind = unload ? SceneOpKind.Unload : additive ? SceneOpKind.Additive : SceneOpKind.Single;
			s.op = new AsyncOperation();
			s_SceneOps.Add(s);
			return s.op;
		}

		static void RunSceneOps()
		{
			SceneOp[] ops = s_SceneOps.ToArray();
			s_SceneOps.Clear();
			foreach (SceneOp s in ops)
			{
				if (s.kind != SceneOpKind.Additive)
				{
					foreach (GameObject go in s_Objects.ToArray())
					{
						if (!go.m_Destroyed && (object)go.transform.m_Parent == null && !go.m_DontDestroy && (s.kind == SceneOpKind.Single || go.m_Scene == s.name))
						{
							DestroyNow(go);
						}
					}
				}
				if (s.kind == SceneOpKind.Single)
				{
					s_ActiveScene = s.name;
					Time.s_LevelLoad = Time.s_Time;
				}
				if (s.kind != SceneOpKind.Unload && SceneBuilder != null)
				{
					s_BuildingScene = s.name;
					try
					{
						SceneBuilder(s.name);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
					finally
					{
						s_BuildingScene = null;
					}
				}
				s.op.m_Done = true;
			}
		}
	}

	/// <summary>The Unity messages that a script type declares, found by name on it or its base classes.</summary>
	internal sealed class ScriptInfo
	{
		static readonly Dictionary<Type, ScriptInfo> s_Infos = new Dictionary<Type, ScriptInfo>();
		static readonly Dictionary<(Type, string), List<MethodInfo>> s_Methods = new Dictionary<(Type, string), List<MethodInfo>>();

		internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;

		internal static ScriptInfo Get(Type t)
		{
			ScriptInfo info;
			if (!s_Infos.TryGetValue(t, out info))
			{
				info = new ScriptInfo();
				info.Awake = Find(t, "Awake", 0);
				info.OnEnable = Find(t, "OnEnable", 0);
				info.Start = Find(t, "Start", 0);
				info.Update = Find(t, "Update", 0);
				info.LateUpdate = Find(t, "LateUpdate", 0);
				info.FixedUpdate = Find(t, "FixedUpdate", 0);
				info.OnGUI = Find(t, "OnGUI", 0);
				info.OnDisable = Find(t, "OnDisable", 0);
				info.OnDestroy = Find(t, "OnDestroy", 0);
				info.OnApplicationQuit = Find(t, "OnApplicationQuit", 0);
				s_Infos[t] = info;
			}
			return info;
		}

		static MethodInfo Find(Type t, string name, int paramCount)
		{
			return Candidates(t, name).Find(m => m.GetParameters().Length == paramCount);
		}

		/// <summary>The instance methods of that name, most derived first, down to the engine's base classes.</summary>
		static List<MethodInfo> Candidates(Type type, string name)
		{
			List<MethodInfo> list;
			if (!s_Methods.TryGetValue((type, name), out list))
			{
				list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length <= 1)
						{
							list.Add(m);
						}
					}
				}
				s_Methods[(type, name)] = list;
			}
			return list;
		}

		/// <summary>The method a message with this argument calls: one taking the argument, else one taking none.</summary>
		internal static MethodInfo FindMethod(Type type, string name, object arg)
		{
			List<MethodInfo> list = Candidates(type, name);
			MethodInfo m = null;
			if (arg != null)
			{
				m = list.Find(x => x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(arg));
			}
			return m ?? list.Find(x => x.GetParameters().Length == 0) ?? (list.Count > 0 ? list[0] : null);
		}

		internal static object[] Args(MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0)
			{
				return null;
			}
			Type t = ps[0].ParameterType;
			return new object[] { arg == null && t.IsValueType ? Activator.CreateInstance(t) : arg };
		}
	}
}
