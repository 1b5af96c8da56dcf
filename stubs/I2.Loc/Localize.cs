// Stand-in for the I2 Localization library's Localize component: shows its term's translation
// in the Text or TextMesh Pro text on its object, on enable and whenever the language changes;
// a term with no translation shows the term itself.
using System;
using System.Globalization;
using UnityEngine;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		public enum TermModification { DontModify, ToUpper, ToLower, ToUpperFirst, ToTitle }

		public string mTerm = string.Empty;
		public string mTermSecondary = string.Empty;
		public TermModification PrimaryTermModifier = TermModification.DontModify;
		[NonSerialized] public string LastLocalizedLanguage;

		public string Term { get { return mTerm; } set { SetTerm(value); } }

		void OnEnable() { OnLocalize(); }

		void Start() { OnLocalize(); }

		public void SetTerm(string primary) { SetTerm(primary, null); }

		public void SetTerm(string primary, string secondary)
		{
			if (!string.IsNullOrEmpty(primary)) mTerm = primary;
			if (!string.IsNullOrEmpty(secondary)) mTermSecondary = secondary;
			OnLocalize(true);
		}

		// Does nothing while disabled, or when already shown in the current language unless forced.
		public void OnLocalize(bool Force = false)
		{
			if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return;
			string language = LocalizationManager.CurrentLanguage;
			if (!Force && LastLocalizedLanguage == language) return;
			LastLocalizedLanguage = language;
			if (string.IsNullOrEmpty(mTerm)) return;

			string translation;
			if (!LocalizationManager.TryGetTermTranslation(mTerm, out translation)) translation = mTerm;
			translation = Modify(translation, PrimaryTermModifier);

			TMPro.TMP_Text tmp = GetComponent<TMPro.TMP_Text>();
			if (tmp != null) { tmp.text = translation; return; }
			UnityEngine.UI.Text label = GetComponent<UnityEngine.UI.Text>();
			if (label != null) label.text = translation;
		}

		static string Modify(string text, TermModification modifier)
		{
			switch (modifier)
			{
				case TermModification.ToUpper: return text.ToUpper();
				case TermModification.ToLower: return text.ToLower();
				case TermModification.ToUpperFirst: return text.Length == 0 ? text : char.ToUpper(text[0]) + text.Substring(1).ToLower();
				case TermModification.ToTitle: return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
				default: return text;
			}
		}
	}
}
