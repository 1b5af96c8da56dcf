// Stand-in for the I2 Localization library's LocalizeDropdown: fills the Dropdown on its object
// with the translations of its terms, keeping the selected option.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public class LocalizeDropdown : MonoBehaviour
	{
		public List<string> _Terms = new List<string>();

		// With no terms given, the dropdown's own option texts become the terms.
		void OnEnable()
		{
			Dropdown dropdown = GetComponent<Dropdown>();
			if (_Terms.Count == 0 && dropdown != null)
				foreach (Dropdown.OptionData option in dropdown.options) _Terms.Add(option.text);
			OnLocalize();
		}

		public void OnLocalize()
		{
			if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return;
			UpdateLocalization();
		}

		// Rewrites the option texts in place, so the selected value stays and no change is sent.
		// With no terms the dropdown is left as it is.
		public void UpdateLocalization()
		{
			Dropdown dropdown = GetComponent<Dropdown>();
			if (dropdown == null || _Terms.Count == 0) return;
			List<Dropdown.OptionData> options = dropdown.options;
			for (int i = 0; i < _Terms.Count; ++i)
			{
				string text = LocalizationManager.GetTermTranslation(_Terms[i]);
				if (string.IsNullOrEmpty(text)) text = _Terms[i];
				if (i < options.Count) options[i].text = text;
				else options.Add(new Dropdown.OptionData(text));
			}
			if (options.Count > _Terms.Count) options.RemoveRange(_Terms.Count, options.Count - _Terms.Count);
			dropdown.RefreshShownValue();
		}
	}
}
