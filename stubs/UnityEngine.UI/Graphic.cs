// Stand-in for the Unity engine's UI module (UnityEngine.UI.Graphic, MaskableGraphic, VertexHelper):
// graphics keep their colour and material and build their mesh into a VertexHelper when rebuilt;
// nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer)), RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		protected static Material s_DefaultUI = null;
		protected static Texture2D s_WhiteTexture = Texture2D.whiteTexture;

		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		[NonSerialized] bool m_VertsDirty = true;
		[NonSerialized] bool m_MaterialDirty = true;
		[NonSerialized] CanvasRenderer m_CanvasRenderer;
		[NonSerialized] VertexHelper m_Built;

		public static Material defaultGraphicMaterial
		{
			get
			{
				if (s_DefaultUI == null) s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
				return s_DefaultUI;
			}
		}

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color == value) return;
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultMaterial; }
			set
			{
				if (m_Material == value) return;
				m_Material = value;
				SetMaterialDirty();
			}
		}

		public virtual Material materialForRendering { get { return material; } }
		public virtual Texture mainTexture { get { return s_WhiteTexture; } }

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public CanvasRenderer canvasRenderer
		{
			get
			{
				if (m_CanvasRenderer == null)
				{
					m_CanvasRenderer = GetComponent<CanvasRenderer>();
					if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
				}
				return m_CanvasRenderer;
			}
		}

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
			SetMaterialDirty();
		}

		/// <summary>
		/// Does nothing in this stub; Unity marks the layout of the graphic's rect for rebuild.
		/// </summary>
		public virtual void SetLayoutDirty() { }
		/// <summary>
		/// Only a flag is set, and nothing is rebuilt until Rebuild is called; Unity registers the
		/// graphic with the canvas update registry to rebuild before the next render.
		/// </summary>
		public virtual void SetVerticesDirty() { m_VertsDirty = true; }
		public virtual void SetMaterialDirty() { m_MaterialDirty = true; }

		/// <summary>Stand-in harness: does what the engine does before drawing a dirty graphic (the mesh is
		/// built again through OnPopulateMesh, the material handed on).</summary>
		public void Rebuild()
		{
			if (m_VertsDirty)
			{
				m_VertsDirty = false;
				UpdateGeometry();
			}
			if (m_MaterialDirty)
			{
				m_MaterialDirty = false;
				UpdateMaterial();
			}
		}

		protected virtual void UpdateGeometry()
		{
			var vh = new VertexHelper();
			OnPopulateMesh(vh);
			// The mesh is kept here and never handed to the canvas renderer, which Unity does at
			// this step.
			m_Built = vh;
		}

		protected virtual void UpdateMaterial()
		{
			canvasRenderer.SetMaterial(materialForRendering, mainTexture);
		}

		// The default mesh: one quad over the rect, in the graphic's colour.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			Color c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		public Rect GetPixelAdjustedRect()
		{
			RectTransform rt = rectTransform;
			// The rect comes back unsnapped; Unity snaps it to whole pixels on a pixel-perfect
			// canvas.
			return rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// Cross-fades act at once: the tint is set on the canvas renderer without a tween.
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
		}

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
		{
			if (!useRGB && !useAlpha) return;
			Color c = canvasRenderer.GetColor();
			if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
			if (useAlpha) c.a = targetColor.a;
			canvasRenderer.SetColor(c);
		}

		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}
	}

	/// <summary>
	/// No masking or clipping here, unlike Unity's MaskableGraphic.
	/// </summary>
	public abstract class MaskableGraphic : Graphic
	{
	}

	// Collects the vertices and triangle indices a graphic builds.
	public class VertexHelper
	{
		readonly List<UIVertex> m_Verts = new List<UIVertex>();
		readonly List<int> m_Indices = new List<int>();

		public int currentVertCount { get { return m_Verts.Count; } }

		public void Clear()
		{
			m_Verts.Clear();
			m_Indices.Clear();
		}

		public void AddVert(Vector3 position, Color color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
		{
			m_Verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
		}

		public void AddVert(Vector3 position, Color color, Vector2 uv0)
		{
			AddVert(position, color, uv0, Vector2.zero, UIVertex.simpleVert.normal, UIVertex.simpleVert.tangent);
		}

		public void AddVert(UIVertex v) { m_Verts.Add(v); }

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_Indices.Add(idx0);
			m_Indices.Add(idx1);
			m_Indices.Add(idx2);
		}

		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = currentVertCount;
			for (int i = 0; i < 4; ++i) AddVert(verts[i]);
			AddTriangle(start, start + 1, start + 2);
			AddTriangle(start + 2, start + 3, start);
		}

		// The indices are taken as they are.
		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			if (verts != null) m_Verts.AddRange(verts);
			if (indices != null) m_Indices.AddRange(indices);
		}

	}
}
