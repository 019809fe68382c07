using System.Collections.Generic;
using System.IO;

namespace JalraLia.NET.Common.Localization
{
	/// <summary>
	/// Texts by id, read from the string table Strings.txt (one "id TAB text" a line) that the
	/// library carries
	/// </summary>
	public static class DTLocalization
	{
		private static readonly Dictionary<int, string> Strings = Load();

		/// <summary>
		/// The text of the id, or an empty string for an id the table lacks
		/// </summary>
		public static string GetString(int id)
		{
			string text;
			return Strings.TryGetValue(id, out text) ? text : string.Empty;
		}

		private static Dictionary<int, string> Load()
		{
			var strings = new Dictionary<int, string>();
			using (var stream = typeof(DTLocalization).Assembly.GetManifestResourceStream("JalraLia.NET.Common.Localization.Strings.txt"))
			using (var reader = new StreamReader(stream))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var tab = line.IndexOf('\t');
					if (tab > 0)
					{
						strings[int.Parse(line.Substring(0, tab))] = line.Substring(tab + 1);
					}
				}
			}

			return strings;
		}
	}
}
