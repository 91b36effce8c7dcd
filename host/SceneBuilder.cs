using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the scenes that the editor would have saved: the root objects that the code finds by name
/// or type, with each serialized reference filled by Fill with a blank placeholder of its type.
/// A component's inspector values, where the game needs them, come from
/// Assets/Resources/Settings/&lt;Type&gt;.json.
/// </summary>
public static class SceneBuilder
{
	public const string MAIN_SCENE = "Main";
	const int MAX_DEPTH = 4;

	// Fields that the scene leaves empty: the code sets them at run time.
	static readonly HashSet<string> leftEmpty = new HashSet<string> { "GameState.editor", "GameState.mMusicGenerator" };

	// Components that the code fetches from a placeholder, by the field's name or the entry's id.
	static readonly Dictionary<string, Type[]> carries = new Dictionary<string, Type[]>
	{
		{ "VRUICamera", new[] { typeof(ColorOverlay) } },
		{ "PowerupSpawner", new[] { typeof(Powerup_RandomSpawner) } },
	};

	// Tags that the code finds a placeholder by, by the field's name.
	static readonly Dictionary<string, string> tags = new Dictionary<string, string>
	{
		{ "mHudTemplate", "TheHUD" },
	};

	// The data keys that each list's items show in a label, by the list's field name.
	static readonly Dictionary<string, string[]> listLabels = new Dictionary<string, string[]>
	{
		{ "modeList", new[] { "buttonName" } },
	};

	// Scene objects that other objects' fields link to, by type.
	static readonly Dictionary<Type, Component> linked = new Dictionary<Type, Component>();

	public static void Build(string sceneName)
	{
		if (sceneName == MAIN_SCENE)
			BuildMain();
		else if (GameState.Instance() && GameState.Instance().worldDef != null)
			BuildWorld(sceneName, GameState.Instance().worldDef);
	}

	/// <summary>
	/// A world's optimized scene: an OptimizedScene holding one template per object definition,
	/// copied from the templates that the world's definition built when it was loaded.
	/// </summary>
	static void BuildWorld(string sceneName, WorldDefinition world)
	{
		GameObject root = new GameObject(sceneName);
		OptimizedScene scene = root.AddComponent<OptimizedScene>();
		scene.spawnablePrefabs = new GameObject[world.ObjectDefinitions.Count];
		for (int i = 0; i < scene.spawnablePrefabs.Length; i++)
		{
			GameObject template = world.ObjectDefinitions[i].prefab;
			scene.spawnablePrefabs[i] = template ? Object.Instantiate(template, root.transform) : new GameObject(world.ObjectDefinitions[i].id, typeof(SpawnObjectScriptBase));
			scene.spawnablePrefabs[i].transform.SetParent(root.transform, false);
		}
	}

	static void BuildMain()
	{
		linked.Clear();
		RenderSettings.skybox = new Material(Shader.Find("Skybox"));
		new GameObject("Directional Light", typeof(Light)).tag = "sunlight";

		GameObject cameraRoot = new GameObject("PlayerCameraRoot");
		GameObject mainCamera = new GameObject("Main Camera", typeof(Camera), typeof(AudioSource));
		mainCamera.tag = "MainCamera";
		mainCamera.transform.SetParent(cameraRoot.transform, false);
		Add(mainCamera, typeof(ScreenOverlayManager), 0);

		GameObject horizonRoot = new GameObject("HorizonObjRoot");
		GameObject horizon = new GameObject("Horizon", typeof(MeshRenderer));
		horizon.transform.SetParent(horizonRoot.transform, false);
		new GameObject("SunsetGlow", typeof(MeshRenderer)).transform.SetParent(horizonRoot.transform, false);

		GameObject gameStateObj = new GameObject("GameState");
		gameStateObj.SetActive(false);
		GameState game = Link(gameStateObj.AddComponent<GameState>());
		Link(gameStateObj.AddComponent<RaceTheSunRemoteSettings>());

		GameObject guiObj = new GameObject("NGUICamera", typeof(Camera), typeof(UICamera), typeof(AudioListener));
		guiObj.SetActive(false);
		NGUIManager gui = Link(guiObj.AddComponent<NGUIManager>());
		GameObject anchor = new GameObject("RootAnchor");
		anchor.transform.parent = guiObj.transform;

		game.primaryCamera = mainCamera;
		game.primaryCameraRoot = cameraRoot.transform;
		game.mHorizonRoot = horizonRoot;
		game.mHorizon = horizon;
		Setup(game, 0);
		// The GUI's panels lie under the anchor, saved inactive until the code shows them.
		Setup(gui, 0, anchor.transform, false);

		gameStateObj.SetActive(true);
		guiObj.SetActive(true);
	}

	static T Link<T>(T component) where T : Component
	{
		linked[typeof(T)] = component;
		return component;
	}

	static Component Add(GameObject obj, Type type, int depth)
	{
		Component component = type == typeof(Transform) ? obj.transform : obj.AddComponent(type);
		Setup(component, depth);
		return component;
	}

	/// <summary>Gives a component its inspector values and fills its empty references.</summary>
	static void Setup(Component component, int depth, Transform parent = null, bool active = true)
	{
		TextAsset settings = Resources.Load<TextAsset>("Settings/" + component.GetType().Name);
		if (settings)
			JsonUtility.FromJsonOverwrite(settings.text, component);
		Fill(component, depth, parent ?? component.transform, active);
		if (component is NGUI_ListPopulator)
			SetupListItem((NGUI_ListPopulator)component);
	}

	/// <summary>Fills each serialized reference that is still empty, and those inside the data it holds.</summary>
	static void Fill(object owner, int depth, Transform parent, bool active, string label = null)
	{
		for (Type type = owner.GetType(); type != null && type.Assembly != typeof(Object).Assembly && type != typeof(object); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!IsSerialized(field) || leftEmpty.Contains(type.Name + "." + field.Name))
					continue;
				object value = field.GetValue(owner);
				if (value == null || (value is Object && !(Object)value) || (value is IList && ((IList)value).Count == 0))
				{
					object blank = Placeholder(field.FieldType, label ?? field.Name, IsPrefab(field.Name), parent, active, depth);
					if (blank != null)
						field.SetValue(owner, blank);
				}
				else if (value is IList)
				{
					foreach (object item in (IList)value)
					{
						if (IsData(item))
							Fill(item, depth + 1, parent, active, Label(item));
					}
				}
				else if (IsData(value))
					Fill(value, depth + 1, parent, active);
			}
		}
	}

	static bool IsSerialized(FieldInfo field)
	{
		if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
			return false;
		return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
	}

	/// <summary>An entry of a list is known by its first text field, as the inspector shows it.</summary>
	static string Label(object item)
	{
		foreach (FieldInfo field in item.GetType().GetFields())
		{
			if (field.FieldType == typeof(string))
				return string.IsNullOrEmpty((string)field.GetValue(item)) ? null : (string)field.GetValue(item);
		}
		return null;
	}

	static bool IsData(object value)
	{
		return value != null && !(value is Object) && value.GetType().IsClass && value.GetType().IsDefined(typeof(SerializableAttribute), false) && !(value is string);
	}

	/// <summary>A blank value of the type: an object, a new object carrying the component, one element for a list of references.</summary>
	static object Placeholder(Type type, string name, bool prefab, Transform parent, bool active, int depth)
	{
		if (depth > MAX_DEPTH)
			return null;
		if (type == typeof(string))
			return "";
		// A list of references gets one placeholder; a list of data starts empty.
		if (type.IsArray)
		{
			bool references = typeof(Object).IsAssignableFrom(type.GetElementType());
			Array array = Array.CreateInstance(type.GetElementType(), references ? 1 : 0);
			if (references)
				array.SetValue(Placeholder(type.GetElementType(), name, prefab, parent, active, depth + 1), 0);
			return array;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			IList list = (IList)Activator.CreateInstance(type);
			Type element = type.GetGenericArguments()[0];
			if (typeof(Object).IsAssignableFrom(element))
				list.Add(Placeholder(element, name, prefab, parent, active, depth + 1));
			return list;
		}
		if (type.IsValueType)
			return null;
		if (type == typeof(GameObject))
			return Child(name, prefab, parent, active, depth);
		if (typeof(Component).IsAssignableFrom(type))
		{
			Component existing;
			if (linked.TryGetValue(type, out existing))
				return existing;
			return type.IsAbstract ? null : Add(Child(name, prefab, parent, active, depth), type, depth + 1);
		}
		if (typeof(ScriptableObject).IsAssignableFrom(type))
			return Resources.Load(type.Name, type) ?? ScriptableObject.CreateInstance(type);
		if (typeof(Object).IsAssignableFrom(type))
		{
			if (type == typeof(Material))
				return new Material(Shader.Find(""));
			ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
			return ctor == null || type.IsAbstract ? null : ctor.Invoke(null);
		}
		if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
		{
			object plain = Activator.CreateInstance(type);
			Fill(plain, depth + 1, parent, active);
			return plain;
		}
		return null;
	}

	/// <summary>A list's item is a key-navigable button with a label for each key it shows.</summary>
	static void SetupListItem(NGUI_ListPopulator list)
	{
		list.prefabItem.AddComponent<UIButtonKeys>();
		string[] ids;
		if (!listLabels.TryGetValue(list.name, out ids))
			return;
		list.itemLookup = new NGUI_ListPopulator.ListItemLookup[ids.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			GameObject label = new GameObject(ids[i], typeof(UILabel));
			label.transform.SetParent(list.prefabItem.transform, false);
			list.itemLookup[i] = new NGUI_ListPopulator.ListItemLookup { id = ids[i], objectLink = label };
		}
	}

	static bool IsPrefab(string fieldName)
	{
		string name = fieldName.ToLowerInvariant();
		return name.Contains("prefab") || name.Contains("template");
	}

	static GameObject Child(string name, bool prefab, Transform parent, bool active, int depth)
	{
		GameObject obj = new GameObject(name);
		string tag;
		if (tags.TryGetValue(name, out tag))
			obj.tag = tag;
		Type[] components;
		if (carries.TryGetValue(name, out components))
		{
			foreach (Type component in components)
				Add(obj, component, depth + 1);
		}
		if (prefab)
			return Engine.Prefab(obj);
		obj.SetActive(active);
		if (parent)
			obj.transform.SetParent(parent, false);
		return obj;
	}
}
