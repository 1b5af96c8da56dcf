/*
 * Draws curved lines between pairs of RectTransforms as one UI mesh. Each Line names two
 * rectangles, a pivot on each and end velocities. RefreshLines, run each frame and whenever lines
 * is assigned, turns these into positions in this graphic's space and caches them in BuiltLine,
 * marking the graphic dirty only when a value moves by more than a small epsilon. OnPopulateMesh
 * then triangulates each cached line with Hermite.Triangulate.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UILines : MaskableGraphic {

	RectTransform m_rect;

	public Texture 			m_Texture;
	

	
	public override Texture mainTexture {
		get {
			
			// Falls back to the UI white texture, so lines draw in their vertex colour alone.
			return m_Texture == null ? s_WhiteTexture : m_Texture;
		}
	}
	public Texture texture {
		get{
			return m_Texture;
		}
		set {
			if (m_Texture == value) {
				return;
			}
			
			m_Texture = value;
			// Both must be dirtied: one to rebuild the mesh, the other to rebind the texture.
			SetVerticesDirty ();
			SetMaterialDirty ();
		}
	}

	[System.Serializable]
	public class Line
	{
		public RectTransform	m_start_rect;
		public Vector2			m_start_pivot;
		public Vector2			m_start_vel;
		public RectTransform	m_end_rect;
		public Vector2			m_end_pivot;
		public Vector2			m_end_vel;

		public Color			m_color;
	}

	[System.Serializable]
	public class BuiltLine
	{
		public Vector2			m_start_pos;
		public Vector2			m_start_vel;

		public Vector2			m_end_pos;
		public Vector2			m_end_vel;

		public Color			m_color;
	}
	
	private Line[]				m_lines;
	public Line[]				lines { get { return m_lines; } set { m_lines = value; RefreshLines(); } }

	private BuiltLine[]			m_built_lines;

	public float 				m_z;

	public bool					m_midpoint_lines = true;

	public float				m_radius = 1.0f;

	public Vector2 GetRectPivot(Vector2 pivot, RectTransform rect_transform)
	{
		Rect rect = rect_transform.rect;
		// Turns a normalised pivot into a point inside the rectangle; pivot (0.5, 0.5) on a
		// rectangle spanning -50 to 50 gives (0, 0).
		Vector2 uv = new Vector2(pivot.x * rect.size.x, pivot.y * rect.size.y) + rect.min;

		// Converts the point through world space into this graphic's local space. m_rect must
		// already be set by RefreshLines or OnPopulateMesh.
		return m_rect.InverseTransformPoint(rect_transform.TransformPoint(uv));
	}

	public void Update () {

		RefreshLines ();
	}


	void RefreshLines()
	{
		m_rect = this.GetComponent<RectTransform>();

		float epsilon = 0.0001f;

		// build cached lines
		if(m_lines != null)
		{
			if (m_built_lines == null || m_built_lines.Length != m_lines.Length) {
				// Reallocates only when the count changes; new entries start zeroed, so the next
				// comparison marks them dirty.
				m_built_lines = new BuiltLine[m_lines.Length];
				for (int i=0; i < m_built_lines.Length; ++i) {
					m_built_lines[i] = new BuiltLine();
				}
			}

			for (int i = 0; i < m_lines.Length;++i) {

				// A line missing either rectangle keeps its last built values, and OnPopulateMesh
				// still triangulates it.
				if (m_lines[i].m_start_rect != null  &&
				   m_lines[i].m_end_rect != null) {
					
					// only rebuild when something changed
					Vector2 p0 = GetRectPivot (m_lines [i].m_start_pivot, m_lines [i].m_start_rect);
					Vector2 p1 = GetRectPivot (m_lines [i].m_end_pivot, m_lines [i].m_end_rect);
					
					if (!p0.IsEffectivelyEqual(m_built_lines [i].m_start_pos, epsilon) ||
					    !p1.IsEffectivelyEqual(m_built_lines [i].m_end_pos, epsilon) ||
					    !m_lines[i].m_start_vel.IsEffectivelyEqual(m_built_lines [i].m_start_vel, epsilon) ||
					    !m_lines[i].m_end_vel.IsEffectivelyEqual(m_built_lines [i].m_end_vel, epsilon) ||
					    !Utils.IsEffectivelyEqual((Vector4)m_lines[i].m_color, (Vector4)m_built_lines [i].m_color, epsilon) ) {
					
						m_built_lines [i].m_start_pos = p0;
						m_built_lines [i].m_start_vel = m_lines [i].m_start_vel;
						m_built_lines [i].m_end_pos = p1;
						m_built_lines [i].m_end_vel = m_lines [i].m_end_vel;
						m_built_lines [i].m_color = m_lines [i].m_color;
						// Marks both the mesh and the material dirty, so OnPopulateMesh runs
						// again.
						SetAllDirty ();
					}
					
				}					
			}
		} else {
			if (m_built_lines != null)
			{
				m_built_lines = null;
				// Clearing the cache and dirtying the mesh makes OnPopulateMesh draw nothing.
				SetAllDirty (); // remove lines
			}
		}
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{

		m_rect = this.GetComponent<RectTransform>();

		vh.Clear ();



		if (m_built_lines == null)
			return;

		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Color> cols = new List<Color>();
		
		List<int>  tris = new List<int>();

		for (int i=0; i < m_built_lines.Length; ++i) {

			int begin = verts.Count;

			Vector2 start = m_built_lines [i].m_start_pos;
			Vector2 end = m_built_lines [i].m_end_pos;

			Vector2 [] p;
			Vector2 [] vel;

			// Nearly level lines, or every line with m_midpoint_lines off, are drawn as a single curve;
			// all others get two extra points at the mid x, making a horizontal, vertical, then
			// horizontal route.
			if (Mathf.Abs(start.y - end.y) < 0.001f || !m_midpoint_lines)
			{
				p = new Vector2[2];
				vel = new Vector2[2];
				p[0] = start;
				p[1] = end;
				
				vel[0] = m_built_lines [i].m_start_vel;
				vel[1] = m_built_lines [i].m_end_vel;
			}
			else
			{
				p = new Vector2[4];
				vel = new Vector2[4];
				
				// Example: start (0, 0) and end (100, 50) give the points (0, 0), (50, 0), (50,
				// 50) and (100, 50).
				float x = (start.x + end.x) * 0.5f;
				p[0] = start;
				p[1] = new Vector2(x, start.y);
				
				p[2] = new Vector2(x, end.y);
				p[3] = end;

				vel[0] = m_built_lines[i].m_start_vel;
				vel[1] = m_built_lines[i].m_start_vel;
								
				vel[2] = m_built_lines [i].m_end_vel;
				vel[3] = m_built_lines [i].m_end_vel;
			}
									
			// Whatever vertices this call adds are the ones from begin to verts.Count; the loop
			// below colours them.
			Hermite.Triangulate (p, vel, 5, m_radius, m_z, verts, uvs, tris);

			for (int j = begin; j < verts.Count; ++j) {
				// The graphic's own colour tints every line's colour.
				cols.Add (this.color * m_built_lines [i].m_color);
			}
		}

		
		List<UIVertex> stream = new List<UIVertex>(verts.Count);
		for (int i = 0; i < verts.Count; ++i)
		{

			UIVertex v = new UIVertex ();
			v.position = verts [i];
			v.normal = Vector3.forward;
			v.tangent = Vector3.right;
			
			v.uv0 = uvs [i];
			v.color = cols [i];

			stream.Add (v);
		}
		
		// Each UIVertex is taken from the same index in verts, uvs and cols, so all three lists
		// must stay the same length.
		vh.AddUIVertexStream (stream, tris);
	}
}
