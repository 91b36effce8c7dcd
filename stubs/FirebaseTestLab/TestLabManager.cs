// Stands in for the Firebase Test Lab manager; the game only declares a field of this type.
namespace Firebase.TestLab
{
	public class TestLabManager
	{
	}
}
