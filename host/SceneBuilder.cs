using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the scenes that the editor would have saved: the root objects that the code finds by name
/// or type, with each serialized reference filled by Fill with a blank placeholder of its type.
/// </summary>
public static class SceneBuilder
{
	public const string MAIN_SCENE = "Main";
	const int MAX_DEPTH = 4;

	// Scene objects that other objects' fields link to, by type.
	static readonly Dictionary<Type, Component> linked = new Dictionary<Type, Component>();

	public static void Build(string sceneName)
	{
		if (sceneName == MAIN_SCENE)
			BuildMain();
	}

	static void BuildMain()
	{
		linked.Clear();

		GameObject mainCamera = new GameObject("Main Camera", typeof(Camera), typeof(AudioSource));
		mainCamera.tag = "MainCamera";

		GameObject gameStateObj = new GameObject("GameState");
		gameStateObj.SetActive(false);
		GameState game = Link(gameStateObj.AddComponent<GameState>());
		Link(gameStateObj.AddComponent<RaceTheSunRemoteSettings>());

		GameObject guiObj = new GameObject("NGUICamera", typeof(Camera), typeof(UICamera), typeof(AudioListener));
		guiObj.SetActive(false);
		NGUIManager gui = Link(guiObj.AddComponent<NGUIManager>());
		new GameObject("RootAnchor").transform.parent = guiObj.transform;

		game.primaryCamera = mainCamera;
		Fill(game, 0);
		Fill(gui, 0);

		gameStateObj.SetActive(true);
		guiObj.SetActive(true);
	}

	static T Link<T>(T component) where T : Component
	{
		linked[typeof(T)] = component;
		return component;
	}

	/// <summary>Fills each serialized reference of the component that is still empty.</summary>
	public static void Fill(object owner, int depth)
	{
		Component ownerComponent = owner as Component;
		for (Type type = owner.GetType(); type != null && type.Assembly != typeof(Object).Assembly && type != typeof(object); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!IsSerialized(field))
					continue;
				object value = field.GetValue(owner);
				bool empty = value == null || (value is Object && !(Object)value) || (value is IList && ((IList)value).Count == 0);
				if (!empty)
					continue;
				object blank = Placeholder(field.FieldType, field.Name, ownerComponent, depth);
				if (blank != null)
					field.SetValue(owner, blank);
			}
		}
	}

	static bool IsSerialized(FieldInfo field)
	{
		if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
			return false;
		return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
	}

	/// <summary>A blank value of the type: an object, a new object carrying the component, one element for a list.</summary>
	static object Placeholder(Type type, string name, Component owner, int depth)
	{
		if (depth > MAX_DEPTH)
			return null;
		if (type == typeof(string))
			return "";
		if (type.IsArray)
		{
			Array array = Array.CreateInstance(type.GetElementType(), 1);
			array.SetValue(Placeholder(type.GetElementType(), name, owner, depth + 1), 0);
			return array;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			IList list = (IList)Activator.CreateInstance(type);
			Type element = type.GetGenericArguments()[0];
			object item = Placeholder(element, name, owner, depth + 1);
			if (item != null || !element.IsValueType)
				list.Add(item);
			return list;
		}
		if (type.IsValueType)
			return Activator.CreateInstance(type);
		if (type == typeof(GameObject))
			return Child(name, owner, IsPrefab(name));
		if (typeof(Component).IsAssignableFrom(type))
		{
			Component existing;
			if (linked.TryGetValue(type, out existing))
				return existing;
			if (type.IsAbstract)
				return null;
			GameObject obj = Child(name, owner, IsPrefab(name));
			Component component = type == typeof(Transform) ? obj.transform : obj.AddComponent(type);
			Fill(component, depth + 1);
			return component;
		}
		if (typeof(ScriptableObject).IsAssignableFrom(type))
		{
			ScriptableObject asset = (ScriptableObject)Resources.Load(type.Name, type) ?? ScriptableObject.CreateInstance(type);
			return asset;
		}
		if (typeof(Object).IsAssignableFrom(type))
		{
			if (type == typeof(Material))
				return new Material(Shader.Find(""));
			ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
			return ctor == null || type.IsAbstract ? null : ctor.Invoke(null);
		}
		if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
		{
			object plain = Activator.CreateInstance(type);
			Fill(plain, depth + 1);
			return plain;
		}
		return null;
	}

	static bool IsPrefab(string fieldName)
	{
		string name = fieldName.ToLowerInvariant();
		return name.Contains("prefab") || name.Contains("template");
	}

	static GameObject Child(string name, Component owner, bool prefab)
	{
		GameObject obj = new GameObject(name);
		if (prefab)
			return Engine.Prefab(obj);
		if (owner)
			obj.transform.SetParent(owner.transform, false);
		return obj;
	}
}
