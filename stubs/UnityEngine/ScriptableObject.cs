// Stands in for the Unity engine: ScriptableObject (a data object; Awake and OnEnable run when it is created).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Awaken(so);
			return so;
		}

		internal static void Awaken(ScriptableObject so)
		{
			ScriptInfo info = ScriptInfo.Get(so.GetType());
			Engine.Call(so, info.Awake);
			Engine.Call(so, info.OnEnable);
		}
	}
}
