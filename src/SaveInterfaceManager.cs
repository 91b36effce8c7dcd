namespace FlippflyCore.Save
{
	/// <summary>
	/// Holds the store that the game registers as its save system.
	/// </summary>
	public static class SaveInterfaceManager
	{
		private static SaveInterface saveSystem;

		public static void SetSaveSystem(SaveInterface system)
		{
			saveSystem = system;
		}
	}
}
