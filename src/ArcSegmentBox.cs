/*
 * Draws a ring segment between two angles and two radii as a UI graphic. It uses its own copy of
 * the material, so colour changes stay on this instance. Update compares the public fields with
 * the values last built and marks the graphic dirty when any differ; OnPopulateMesh then builds 20
 * quads along the arc from the built values. Angles are in radians, with 0 pointing up from the
 * rect centre and growing clockwise.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ArcSegmentBox : MaskableGraphic {
	public float m_min_angle = 0.0f;
	public float m_max_angle = 0.0f;
	public float m_inner_radius = 0.0f;
	public float m_outer_radius = 0.0f;

	public Texture m_sprite;

	Material m_material;
	/// <summary>
	/// The -1 values differ from the 0 defaults, so the first Update always triggers a build.
	/// </summary>
	float m_built_min_angle = -1.0f;
	float m_built_max_angle = -1.0f;
	float m_built_inner_radius = -1.0f;
	float m_built_outer_radius = -1.0f;

	RectTransform m_rect;

	public override Texture mainTexture {
		get {
			return m_sprite;
		}
	}

	public override Material materialForRendering {
		get {
			if(m_material == null) {
				// Created on first use; the color property reads and writes this copy.
				m_material = new Material(this.material);
			}
			return m_material;
		}
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		DestroyImmediate(m_material);
	}

	public override Color color {
		get {
			return materialForRendering.color;
		}
		set {
			materialForRendering.color = value;
		}
	}

	public void Update() {
		if(m_min_angle != m_built_min_angle ||
			m_max_angle != m_built_max_angle ||
			m_inner_radius != m_built_inner_radius ||
			m_outer_radius != m_built_outer_radius) {
			m_built_min_angle = m_min_angle;
			m_built_max_angle = m_max_angle;
			m_built_inner_radius = m_inner_radius;
			m_built_outer_radius = m_outer_radius;
			SetAllDirty();
		}
	}

	UIVertex BuildVert(float x, float y) {
		// x picks the angle and y the radius; both are also the UVs, so u runs along the arc and v
		// runs from the inner to the outer radius.
		float a = Mathf.Lerp(m_built_min_angle, m_built_max_angle, x);
		float r = Mathf.Lerp(m_built_inner_radius, m_built_outer_radius, y);
		// Sin for x and cos for y puts angle 0 straight up and π/2 to the right.
		float dx = r * Mathf.Sin(a) + m_rect.rect.center.x;
		float dy = r * Mathf.Cos(a) + m_rect.rect.center.y;
		return new UIVertex() { color = Color.white, normal = Vector3.forward, tangent = Vector3.right, position = new Vector3(dx, dy, 0f), uv0 = new Vector2(x, y), uv1 = new Vector2(x, y) };
	}

	protected override void OnPopulateMesh(VertexHelper vh) {
		m_rect = GetComponent<RectTransform>();

		vh.Clear();

		var verts = new UIVertex[4];

		// Each quad spans 1/20 of the angle range; for example, 0 to π gives 9 degrees per quad.
		int count = 20;
		for(int i=0; i<count; i++) {
			float x = (float)i / (float)count;
			float nx = (float)(i + 1) / (float)count;

			verts[0] = BuildVert(x, 0f);
			verts[1] = BuildVert(nx, 0f);
			verts[2] = BuildVert(nx, 1f);
			verts[3] = BuildVert(x, 1f);

			vh.AddUIVertexQuad(verts);
		}
	}
}
