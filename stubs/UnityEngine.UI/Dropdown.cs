// Stand-in for the Unity engine's UI module (UnityEngine.UI.Dropdown): keeps its options and chosen
// value, fires onValueChanged when the value changes and shows the chosen option in its caption. The
// list is never opened.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			[SerializeField] Sprite m_Image;

			public OptionData() { }
			public OptionData(string text) { m_Text = text; }

			public string text { get { return m_Text; } set { m_Text = value; } }
			public Sprite image { get { return m_Image; } set { m_Image = value; } }
		}

		[Serializable]
		public class OptionDataList
		{
			[SerializeField] List<OptionData> m_Options = new List<OptionData>();

			public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] Text m_CaptionText;
		[SerializeField] Image m_CaptionImage;
		[SerializeField] int m_Value;
		[SerializeField] OptionDataList m_Options = new OptionDataList();
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options
		{
			get { return m_Options.options; }
			set
			{
				m_Options.options = value;
				RefreshShownValue();
			}
		}

		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		// A value is kept within the options; with no options it does not change.
		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue()
		{
			OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
			if (m_CaptionText != null) m_CaptionText.text = data != null && data.text != null ? data.text : "";
			if (m_CaptionImage != null)
			{
				m_CaptionImage.sprite = data != null ? data.image : null;
				m_CaptionImage.enabled = m_CaptionImage.sprite != null;
			}
		}

		public void AddOptions(List<string> options)
		{
			foreach (string s in options) this.options.Add(new OptionData(s));
			RefreshShownValue();
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}
	}
}
