// Stands in for the I2 Localization manager: the languages are the string tables found under Assets/Resources/Localized.
using System.Collections.Generic;
using System.IO;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		const string LocalizedFolder = "Assets/Resources/Localized";

		public static string CurrentLanguage = "English";

		/// <summary>
		/// The paths of the string tables found by UpdateSources.
		/// </summary>
		public static List<string> Sources = new List<string>();

		public static void UpdateSources()
		{
			Sources.Clear();
			if (!Directory.Exists(LocalizedFolder))
				return;
			List<string> dirs = new List<string>(Directory.GetDirectories(LocalizedFolder));
			dirs.Sort(System.StringComparer.Ordinal);
			foreach (string dir in dirs)
			{
				string table = Path.Combine(dir, "Strings.xml");
				if (File.Exists(table))
					Sources.Add(table);
			}
		}

		/// <summary>
		/// The name of each folder that holds a Strings.xml table.
		/// </summary>
		public static List<string> GetAllLanguages()
		{
			if (Sources.Count == 0)
				UpdateSources();
			List<string> languages = new List<string>();
			foreach (string table in Sources)
				languages.Add(Path.GetFileName(Path.GetDirectoryName(table)));
			return languages;
		}
	}
}
