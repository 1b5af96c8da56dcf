// Stand-in for the TextMesh Pro library: text components that keep their text and settings and
// draw nothing.
using UnityEngine;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}

	public class TMP_Text : UnityEngine.UI.MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected float m_fontSizeMax = 72f;
		[SerializeField] protected bool m_enableAutoSizing;

		public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
		// With auto sizing the largest allowed size is shown: there is no layout for the text to overflow.
		public float fontSize { get { return m_enableAutoSizing ? m_fontSizeMax : m_fontSize; } set { m_fontSize = value; } }
		public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; } }
		public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; } }
	}

	public class TextMeshPro : TMP_Text
	{
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
