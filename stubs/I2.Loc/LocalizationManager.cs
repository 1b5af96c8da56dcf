// Stand-in for the I2 Localization library's LocalizationManager: the translations come from the
// game's terms file (Resources "I2Languages", a CSV of Key and one column per language), loaded
// the first time the sources are used.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static readonly List<LanguageSource> s_sources = new List<LanguageSource>();
		static string s_current_language = string.Empty;

		public static List<LanguageSource> Sources { get { InitializeIfNeeded(); return s_sources; } }

		// The first language of the sources until another one is chosen.
		public static string CurrentLanguage
		{
			get
			{
				InitializeIfNeeded();
				if (string.IsNullOrEmpty(s_current_language) || GetSupportedLanguage(s_current_language) == null)
				{
					s_current_language = string.Empty;
					foreach (LanguageSource source in s_sources)
						if (source.mLanguages.Count > 0) { s_current_language = source.mLanguages[0].Name; break; }
				}
				return s_current_language;
			}
			set
			{
				InitializeIfNeeded();
				string language = GetSupportedLanguage(value);
				if (string.IsNullOrEmpty(language) || language == CurrentLanguage) return;
				s_current_language = language;
				LocalizeAll(true);
			}
		}

		// Empty sources are filled from the terms file; with no file there is one empty source.
		static void InitializeIfNeeded()
		{
			if (s_sources.Count > 0) return;
			var source = new LanguageSource();
			s_sources.Add(source);
			TextAsset asset = Resources.Load<TextAsset>("I2Languages");
			if (asset != null) source.Import_CSV(string.Empty, asset.text);
		}

		static string GetSupportedLanguage(string language)
		{
			if (string.IsNullOrEmpty(language)) return null;
			foreach (LanguageSource source in s_sources)
			{
				int index = source.GetLanguageIndex(language, false);
				if (index < 0) index = source.GetLanguageIndex(language, true);
				if (index >= 0) return source.mLanguages[index].Name;
			}
			return null;
		}

		public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true)
		{
			if (Initialize) InitializeIfNeeded();
			foreach (LanguageSource source in s_sources)
				if (source.GetLanguageIndex(Language, AllowDiscartingRegion) >= 0) return true;
			return false;
		}

		public static string GetTermTranslation(string Term)
		{
			string translation;
			TryGetTermTranslation(Term, out translation);
			return translation;
		}

		// A missing term, or one with no text for the current language, gives an empty text and false.
		public static bool TryGetTermTranslation(string Term, out string Translation)
		{
			Translation = string.Empty;
			if (string.IsNullOrEmpty(Term)) return false;
			string language = CurrentLanguage;
			foreach (LanguageSource source in s_sources)
			{
				int index = source.GetLanguageIndex(language);
				TermData data = index >= 0 ? source.GetTermData(Term) : null;
				string text = data != null ? data.GetTranslation(index) : null;
				if (!string.IsNullOrEmpty(text)) { Translation = text; return true; }
			}
			return false;
		}

		// Updates every Localize and LocalizeDropdown of the scene to the current language.
		public static void LocalizeAll(bool Force = false)
		{
			foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
				localize.OnLocalize(Force);
			foreach (LocalizeDropdown dropdown in UnityEngine.Object.FindObjectsOfType<LocalizeDropdown>())
				dropdown.OnLocalize();
		}
	}
}
