// Stand-in for the Unity engine's UI module (UnityEngine.UI.InputField): keeps its text (cut to the
// character limit) and fires onValueChanged when it changes. No keys are typed into it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] int m_CharacterLimit;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] protected string m_Text = "";

		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == value) return;
				value = value ?? "";
				m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
				m_OnValueChanged.Invoke(m_Text);
			}
		}
	}
}
