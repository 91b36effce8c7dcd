// Stands in for the Unity engine: UnityEngine.UI base components (nothing is drawn).
namespace UnityEngine.UI
{
	public class UIBehaviour : MonoBehaviour
	{
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}
}
