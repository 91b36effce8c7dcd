// Stands in for the Unity engine: Instantiate's copy of an object tree (serialized fields copied, references inside the tree remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null || original.m_Destroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component)
			{
				source = ((Component)original).gameObject;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if ((object)source == null)
			{
				Object copy = (Object)CopyObject(original, map, 0, true);
				copy.m_Name = original.m_Name + "(Clone)";
				ScriptableObject so = copy as ScriptableObject;
				if ((object)so != null)
				{
					ScriptableObject.Awaken(so);
				}
				return copy;
			}
			GameObject root = CloneTree(source, map);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map, 0);
					if (pair.Key is Behaviour)
					{
						((Behaviour)pair.Value).m_Enabled = ((Behaviour)pair.Key).m_Enabled;
					}
				}
			}
			root.m_Name = source.m_Name + "(Clone)";
			Transform t = root.transform;
			if ((object)parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			else if (!setPose)
			{
				t.m_LocalPosition = source.transform.position;
				t.m_LocalRotation = source.transform.rotation;
			}
			if (setPose)
			{
				t.position = position;
				t.rotation = rotation;
			}
			if (root.activeInHierarchy)
			{
				Engine.ActivateTree(root);
			}
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.m_Name);
			go.m_ActiveSelf = source.m_ActiveSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			Transform st = source.transform;
			Transform t = go.transform;
			map[st] = t;
			t.m_LocalPosition = st.m_LocalPosition;
			t.m_LocalRotation = st.m_LocalRotation;
			t.m_LocalScale = st.m_LocalScale;
			foreach (Component c in source.m_Components)
			{
				if (!(c is Transform))
				{
					map[c] = Engine.CreateComponent(go, c.GetType());
				}
			}
			foreach (Transform child in st.m_Children)
			{
				GameObject copy = CloneTree(child.m_GameObject, map);
				copy.transform.m_Parent = t;
				t.m_Children.Add(copy.transform);
			}
			return go;
		}

		/// <summary>Copies what Unity serializes: public fields not [NonSerialized], and [SerializeField] ones.
		/// Engine and library stand-ins (this assembly) keep their state in fields of any visibility, so all of theirs but [NonSerialized] run-time values are copied.</summary>
		static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
		{
			for (Type t = source.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
					{
						continue;
					}
					object value;
					if (TryCopy(f.GetValue(source), map, depth, out value))
					{
						// Unity serializes a null array or list of the game's own fields as an empty one.
						if (value == null && !engine && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
						{
							value = f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType);
						}
						f.SetValue(target, value);
					}
				}
			}
		}

		static bool TryCopy(object value, Dictionary<object, object> map, int depth, out object result)
		{
			result = value;
			// A null reference of a [Serializable] class type stays null in the copy here, whereas
			// Unity's serializer, which has no null for custom classes, gives such a field a new
			// instance.
			if (value == null || value is string)
			{
				return true;
			}
			object mapped;
			if (value is Object)
			{
				if (map.TryGetValue(value, out mapped))
				{
					result = mapped;
				}
				return true;
			}
			Type type = value.GetType();
			// Any struct is copied whole, with all of its fields. Unity's serializer copies only
			// the serialized fields of a [Serializable] struct, and it leaves a field of any other
			// struct type as the new instance has it.
			if (type.IsPrimitive || type.IsEnum || type.IsValueType)
			{
				return true;
			}
			if (value is Delegate || depth > 10)
			{
				return false;
			}
			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1)
				{
					return false;
				}
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object element;
					if (TryCopy(array.GetValue(i), map, depth + 1, out element))
					{
						copy.SetValue(element, i);
					}
				}
				result = copy;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					object element;
					list.Add(TryCopy(item, map, depth + 1, out element) ? element : null);
				}
				result = list;
				return true;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false))
			{
				result = CopyObject(value, map, depth + 1, false);
				return true;
			}
			return false;
		}

		/// <summary>A new instance with the fields copied; an engine asset (a Material...) through its copy constructor when it has one.</summary>
		static object CopyObject(object value, Dictionary<object, object> map, int depth, bool asset)
		{
			Type type = value.GetType();
			if (asset)
			{
				ConstructorInfo copyCtor = type.GetConstructor(new Type[] { type });
				if (copyCtor != null)
				{
					return copyCtor.Invoke(new object[] { value });
				}
			}
			object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
			map[value] = copy;
			CopyFields(value, copy, map, depth);
			return copy;
		}
	}
}
