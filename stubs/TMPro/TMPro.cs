// Stand-in for the TextMesh Pro library: text components that keep their text and settings and
// draw nothing; the preferred size is worked out from the text's length and the font size.
using System;
using UnityEngine;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
		Left = 513, Center = 514, Right = 516, Justified = 520,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
		MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
	}

	public class TMP_FontAsset : ScriptableObject
	{
	}

	public class TMP_Text : UnityEngine.UI.MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected float m_fontSizeMin = 18f;
		[SerializeField] protected float m_fontSizeMax = 72f;
		[SerializeField] protected bool m_enableAutoSizing;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
		[SerializeField] protected Vector4 m_margin;
		[SerializeField] protected float m_characterSpacing;

		public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
		// With auto sizing the largest allowed size is shown: there is no layout for the text to overflow.
		public float fontSize { get { return m_enableAutoSizing ? m_fontSizeMax : m_fontSize; } set { m_fontSize = value; } }
		public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; } }
		public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; } }

		// Half an em per character plus the spacing (in hundredths of an em), for the longest line.
		public virtual float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in m_text.Split('\n')) longest = Math.Max(longest, line.Length);
				return longest * fontSize * (0.5f + m_characterSpacing / 100f) + m_margin.x + m_margin.z;
			}
		}

		public virtual float preferredHeight { get { return m_text.Split('\n').Length * fontSize + m_margin.y + m_margin.w; } }
	}

	public class TextMeshPro : TMP_Text
	{
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
