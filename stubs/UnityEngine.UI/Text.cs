// Stand-in for the Unity engine's UI module (UnityEngine.UI.Text): keeps its text and font settings
// and draws nothing; its preferred size comes from the stand-in TextGenerator's metrics.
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

		public Font font { get { return m_Font; } set { if (!ReferenceEquals(m_Font, value)) { m_Font = value; SetAllDirty(); } } }
		public int fontSize { get { return m_FontSize; } set { if (m_FontSize != value) { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } } }
		public FontStyle fontStyle { get { return m_FontStyle; } set { if (m_FontStyle != value) { m_FontStyle = value; SetVerticesDirty(); SetLayoutDirty(); } } }
		public float lineSpacing { get { return m_LineSpacing; } set { if (m_LineSpacing != value) { m_LineSpacing = value; SetVerticesDirty(); SetLayoutDirty(); } } }
		public bool supportRichText { get { return m_RichText; } set { if (m_RichText != value) { m_RichText = value; SetVerticesDirty(); SetLayoutDirty(); } } }
		public TextAnchor alignment { get { return m_Alignment; } set { if (m_Alignment != value) { m_Alignment = value; SetVerticesDirty(); } } }
		public bool resizeTextForBestFit { get { return m_BestFit; } set { if (m_BestFit != value) { m_BestFit = value; SetVerticesDirty(); SetLayoutDirty(); } } }
		public int resizeTextMinSize { get { return m_MinSize; } set { if (m_MinSize != value) { m_MinSize = value; SetVerticesDirty(); } } }
		public int resizeTextMaxSize { get { return m_MaxSize; } set { if (m_MaxSize != value) { m_MaxSize = value; SetVerticesDirty(); } } }
		public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { if (m_HorizontalOverflow != value) { m_HorizontalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } } }
		public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { if (m_VerticalOverflow != value) { m_VerticalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } } }

		public float pixelsPerUnit { get { return 1f; } }

		public virtual float preferredWidth
		{
			get { return new TextGenerator().GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit; }
		}

		public virtual float preferredHeight
		{
			get { return new TextGenerator().GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0f))) / pixelsPerUnit; }
		}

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
