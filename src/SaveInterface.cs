namespace FlippflyCore.Save
{
	/// <summary>
	/// A key/value store that the shared save code writes through.
	/// </summary>
	public interface SaveInterface
	{
		void SetString(string key, string value);
		string GetString(string key, string defaultVal);
		void SetInt(string key, int val, bool doSave);
		int GetInt(string key, int defaultVal);
	}
}
