// Stand-in for the Unity engine's UI module (UnityEngine.UI.Image): keeps its sprite and fill settings
// and draws nothing; its mesh is a quad, cut down by the fill amount for horizontal and vertical fills.

namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField] float m_FillAmount = 1f;
		[SerializeField] int m_FillOrigin;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (ReferenceEquals(m_Sprite, value)) return;
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_FillAmount == v) return;
				m_FillAmount = v;
				SetVerticesDirty();
			}
		}

		// Radial fills show whole; horizontal and vertical ones cut the quad and its UVs.
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			if (m_Type == Type.Filled && m_FillAmount <= 0f) return;
			if (m_Type != Type.Filled || m_FillAmount >= 1f || m_FillMethod > FillMethod.Vertical)
			{
				base.OnPopulateMesh(vh);
				return;
			}
			Rect r = GetPixelAdjustedRect();
			Vector2 uvMin = Vector2.zero, uvMax = Vector2.one;
			int axis = m_FillMethod == FillMethod.Horizontal ? 0 : 1;
			float size = axis == 0 ? r.width : r.height;
			// Origin 0 fills from the left or bottom, 1 from the right or top.
			if (m_FillOrigin == 0)
			{
				if (axis == 0) r.xMax = r.xMin + size * m_FillAmount; else r.yMax = r.yMin + size * m_FillAmount;
				uvMax[axis] = m_FillAmount;
			}
			else
			{
				if (axis == 0) r.xMin = r.xMax - size * m_FillAmount; else r.yMin = r.yMax - size * m_FillAmount;
				uvMin[axis] = 1f - m_FillAmount;
			}
			Color c = color;
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, uvMin);
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(uvMin.x, uvMax.y));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, uvMax);
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(uvMax.x, uvMin.y));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}
}
