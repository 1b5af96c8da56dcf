// Stand-in for the Unity engine's UI module (UnityEngine.UI.Text): keeps its text and font settings
// and draws nothing.
using System;

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] Font m_Font;
		[SerializeField] protected string m_Text = "";
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
		[SerializeField] float m_LineSpacing = 1f;
		[SerializeField] bool m_RichText = true;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] bool m_BestFit;
		[SerializeField] int m_MinSize = 10;
		[SerializeField] int m_MaxSize = 40;
		[SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
		[SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					if (string.IsNullOrEmpty(m_Text)) return;
					m_Text = "";
					SetVerticesDirty();
				}
				else if (m_Text != value)
				{
					m_Text = value;
					SetVerticesDirty();
					SetLayoutDirty();
				}
			}
		}

		public int fontSize { get { return m_FontSize; } set { if (m_FontSize != value) { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } } }

		/// <summary>
		/// Fixed at 1 in this stub; Unity derives it from the canvas scale factor.
		/// </summary>
		public float pixelsPerUnit { get { return 1f; } }

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			RectTransform rt = rectTransform;
			return new TextGenerationSettings
			{
				generationExtents = extents,
				font = m_Font,
				color = color,
				fontSize = m_FontSize,
				lineSpacing = m_LineSpacing,
				richText = m_RichText,
				scaleFactor = pixelsPerUnit,
				fontStyle = m_FontStyle,
				textAnchor = m_Alignment,
				resizeTextForBestFit = m_BestFit,
				resizeTextMinSize = m_MinSize,
				resizeTextMaxSize = m_MaxSize,
				horizontalOverflow = m_HorizontalOverflow,
				verticalOverflow = m_VerticalOverflow,
				pivot = rt != null ? rt.pivot : new Vector2(0.5f, 0.5f)
			};
		}

		// Glyphs are not laid out: a text builds no vertices.
		protected override void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
	}
}
