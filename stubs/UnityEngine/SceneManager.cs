// Stands in for the Unity engine: SceneManager; the host's Engine.SceneBuilder builds a scene on a later frame.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public static class SceneManager
	{
		/// <summary>Loads at the start of the next frame.</summary>
		public static void LoadScene(string sceneName)
		{
			Engine.QueueScene(sceneName, false, false);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			return Engine.QueueScene(sceneName, mode == LoadSceneMode.Additive, false);
		}

		/// <summary>Destroys the objects that the scene's load created, on the next frame.</summary>
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			return Engine.QueueScene(sceneName, false, true);
		}
	}
}
