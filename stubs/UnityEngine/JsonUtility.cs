// Stands in for the Unity engine: JsonUtility over System.Text.Json, on the fields Unity serializes (engine object references are left null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			// Malformed JSON surfaces here as System.Text.Json's JsonException, not as the
			// ArgumentException Unity throws for a parse error.
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				ReadFields(doc.RootElement, objectToOverwrite);
			}
		}

		/// <summary>Public fields not [NonSerialized], and [SerializeField] ones, of serializable types.</summary>
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour) && t != typeof(ValueType); t = t.BaseType)
			{
				list.InsertRange(0, Array.FindAll(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
					f => !f.IsInitOnly && (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType)));
			}
			return list;
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				// Nested containers, such as a list of arrays, pass this check and are read here,
				// though Unity does not serialize nested container types.
				return Serializable(t.GetGenericArguments()[0]);
			}
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object Read(JsonElement e, Type t)
		{
			if (typeof(Object).IsAssignableFrom(t) || e.ValueKind == JsonValueKind.Null && !t.IsValueType)
			{
				return null;
			}
			if (t == typeof(string))
			{
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			}
			if (t == typeof(bool))
			{
				return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
			}
			if (t.IsEnum)
			{
				return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
			}
			if (t.IsPrimitive)
			{
				long l;
				object number = t == typeof(float) || t == typeof(double) || !e.TryGetInt64(out l) ? (object)e.GetDouble() : l;
				return Convert.ChangeType(number, t);
			}
			if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
				foreach (JsonElement x in e.EnumerateArray())
				{
					list.Add(Read(x, et));
				}
				if (!t.IsArray)
				{
					return list;
				}
				Array array = Array.CreateInstance(et, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			object o = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			ReadFields(e, o);
			return o;
		}

		static void ReadFields(JsonElement e, object target)
		{
			if (e.ValueKind != JsonValueKind.Object)
			{
				return;
			}
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				JsonElement v;
				if (e.TryGetProperty(f.Name, out v))
				{
					f.SetValue(target, Read(v, f.FieldType));
				}
			}
		}
	}
}
