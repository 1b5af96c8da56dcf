// Stand-in for the I2 Localization library's LanguageSource, LanguageData and TermData: the
// languages and terms, filled from a CSV terms file (header "Key,English,French", a language
// header may be "Name [code]"; I2's optional "Type" and "Desc" columns are skipped).
using System;
using System.Collections.Generic;
using System.Text;

namespace I2.Loc
{
	[Serializable]
	public class LanguageData
	{
		public string Name;
		public string Code;
	}

	[Serializable]
	public class TermData
	{
		public string Term = string.Empty;
		public string[] Languages = new string[0];

		public string GetTranslation(int idx)
		{
			return idx >= 0 && idx < Languages.Length ? Languages[idx] : null;
		}
	}

	public class LanguageSource
	{
		public List<LanguageData> mLanguages = new List<LanguageData>();
		public List<TermData> mTerms = new List<TermData>();

		public List<string> GetLanguages()
		{
			var names = new List<string>();
			foreach (LanguageData language in mLanguages) names.Add(language.Name);
			return names;
		}

		// The index of a language by name (any case); with AllowDiscartingRegion "English (Canada)"
		// also matches "English".
		public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true)
		{
			if (string.IsNullOrEmpty(language)) return -1;
			for (int i = 0; i < mLanguages.Count; ++i)
				if (string.Equals(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase)) return i;
			if (AllowDiscartingRegion)
			{
				string plain = WithoutRegion(language);
				for (int i = 0; i < mLanguages.Count; ++i)
					if (string.Equals(WithoutRegion(mLanguages[i].Name), plain, StringComparison.OrdinalIgnoreCase)) return i;
			}
			return -1;
		}

		static string WithoutRegion(string language)
		{
			int index = language.IndexOfAny("(/\\[,{".ToCharArray());
			return index < 0 ? language.Trim() : language.Substring(0, index).Trim();
		}

		public TermData GetTermData(string term)
		{
			if (string.IsNullOrEmpty(term)) return null;
			foreach (TermData data in mTerms)
				if (data.Term == term) return data;
			return null;
		}

		// Adds the CSV's languages and terms (Category, when given, prefixes the terms as
		// "Category/Term"); returns an error text, or an empty one.
		public string Import_CSV(string Category, string CSVstring, char Separator = ',')
		{
			List<string[]> rows = ReadCSV(CSVstring, Separator);
			if (rows.Count == 0 || rows[0].Length == 0 || rows[0][0].Trim() != "Key") return "Bad CSV header";
			string[] header = rows[0];
			int first = 1;
			while (first < header.Length && (header[first].Trim() == "Type" || header[first].Trim() == "Desc")) first++;

			var columns = new int[header.Length];
			for (int c = first; c < header.Length; ++c)
			{
				string name = header[c].Trim(), code = string.Empty;
				int open = name.IndexOf('[');
				int close = name.IndexOf(']', Math.Max(open, 0));
				if (open >= 0 && close > open)
				{
					code = name.Substring(open + 1, close - open - 1).Trim();
					name = name.Substring(0, open).Trim();
				}
				columns[c] = GetLanguageIndex(name, false);
				if (columns[c] < 0)
				{
					mLanguages.Add(new LanguageData { Name = name, Code = code });
					columns[c] = mLanguages.Count - 1;
				}
			}
			foreach (TermData data in mTerms)
				if (data.Languages.Length < mLanguages.Count) Array.Resize(ref data.Languages, mLanguages.Count);

			for (int r = 1; r < rows.Count; ++r)
			{
				string[] row = rows[r];
				string key = row[0].Trim();
				if (key.Length == 0) continue;
				if (!string.IsNullOrEmpty(Category)) key = Category + "/" + key;
				TermData data = GetTermData(key);
				if (data == null)
				{
					data = new TermData { Term = key, Languages = new string[mLanguages.Count] };
					mTerms.Add(data);
				}
				for (int c = first; c < header.Length; ++c)
					data.Languages[columns[c]] = c < row.Length ? row[c] : string.Empty;
			}
			return string.Empty;
		}

		// Splits CSV text into rows of fields; quoted fields may hold separators, line breaks and
		// doubled quotes.
		static List<string[]> ReadCSV(string text, char separator)
		{
			var rows = new List<string[]>();
			var fields = new List<string>();
			var field = new StringBuilder();
			bool quoted = false, any = false;
			text = text ?? string.Empty;
			for (int i = 0; i < text.Length; ++i)
			{
				char ch = text[i];
				if (quoted)
				{
					if (ch != '"') field.Append(ch);
					else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); ++i; }
					else quoted = false;
				}
				else if (ch == '"') { quoted = true; any = true; }
				else if (ch == separator) { fields.Add(field.ToString()); field.Clear(); any = true; }
				else if (ch == '\n' || ch == '\r')
				{
					if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
					if (any || field.Length > 0) { fields.Add(field.ToString()); rows.Add(fields.ToArray()); }
					fields.Clear(); field.Clear(); any = false;
				}
				else if (ch != '\uFEFF') { field.Append(ch); any = true; }
			}
			if (any || field.Length > 0) { fields.Add(field.ToString()); rows.Add(fields.ToArray()); }
			return rows;
		}
	}
}
