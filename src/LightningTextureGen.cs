/*
 * Builds a strip of procedural lightning bolts as signed distance fields and packs them into a
 * texture for this renderer. CreateBolt makes a jagged polyline from -0.5 to 0.5 along y. Rebuild
 * draws 16 such bolts into 512x512 buffers through SDFGenerator, converts each to a distance field
 * and stores four fields per RGBA texel, giving a 2048x512 texture. Update binds the current
 * texture every frame, falling back to white, and OnDrawGizmos draws the first bolt of the fixed
 * seed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[ExecuteInEditMode]
public class LightningTextureGen : MonoBehaviour
{
	public Texture2D m_target;

	public float m_thickness = 0.5f;
	public float m_jaggedness = 0.18f;
	public float m_quantise = 32f;

	public int m_num_intervals = 10;

	private void Update()
	{
		if ( m_target == null )
		{
			m_target = Texture2D.whiteTexture;
		}
		
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		block.SetTexture( "_MainTex", m_target );
		GetComponent<Renderer>().SetPropertyBlock( block );
	}

	public void OnDrawGizmos()
	{
		List<Line> lines = CreateBolt();
		
		Gizmos.color = Color.red;
		foreach ( Line line in lines )
		{
			Gizmos.DrawLine( transform.TransformPoint( line.a ), transform.TransformPoint( line.b ) );
		}
	}

	public void Rebuild()
	{
		// The fixed seed makes every rebuild produce the same bolts, while sharing one generator
		// across all 16 makes each bolt differ.
		System.Random random = new System.Random( 1648915044 );
		SDFGenerator.Buffer[] field_buffers = new SDFGenerator.Buffer[16];
		for ( int buffer_index=0; buffer_index < field_buffers.Length; buffer_index++ )
		{
			SDFGenerator.Buffer buffer = new SDFGenerator.Buffer( 512, 512, SDFGenerator.UNDEFINED_OUTSIDE );
			
			List<Line> lines = CreateBolt( random );
			foreach ( Line line in lines )
			{
				// Bolt coordinates in -0.5..0.5 are shifted by 0.5 and scaled to pixels, so (0,
				// -0.5) maps to (256, 0).
				SDFGenerator.ShapeAddLine( buffer, 512f * (line.a + Vector2.one * 0.5f), 512f * (line.b + Vector2.one * 0.5f) );
			}

			SDFGenerator.Buffer distance_field = new SDFGenerator.Buffer ( 512, 512, SDFGenerator.UNDEFINED_OUTSIDE );
			SDFGenerator.GenerateSignedDistanceFieldFromSparseField ( buffer, distance_field );
			field_buffers[ buffer_index ] = distance_field;
		}

		// Guards the divisions below against zero.
		if ( m_quantise == 0f )
		{
			m_quantise = 1f;
		}
		
		// 16 buffers over 4 channels gives 4 tiles across, so the texture is 2048 pixels wide.
		m_target = new Texture2D( field_buffers.Length/4 * 512, 512, TextureFormat.RGBA32, false );
		m_target.filterMode = FilterMode.Bilinear;
		
		for ( int x=0; x<512; x++ )
		{
			for ( int y=0; y<512; y++ )
			{
				for ( int i=0; i<field_buffers.Length; i += 4 )
				{
					Color cur_pixel_colour = new Color();
					// With m_quantise at 32, a texel 16 pixels from the bolt stores 0.5.
					cur_pixel_colour.r = field_buffers[0+i][x, y] / m_quantise;
					cur_pixel_colour.g = field_buffers[1+i][x, y] / m_quantise;
					cur_pixel_colour.b = field_buffers[2+i][x, y] / m_quantise;
					cur_pixel_colour.a = field_buffers[3+i][x, y] / m_quantise;
					// Buffer i+k lands in channel k of tile i/4.
					m_target.SetPixel( x+i/4*512, y, cur_pixel_colour );
				}
			}
		}
		m_target.Apply();
	}

	//--------------------------------

	public class Line
	{
		public Vector2 a;
		public Vector2 b;

		public Line()
		{}
		public Line( Vector2 _a, Vector2 _b )
		{
			a = _a;
			b = _b;
		}
		public float length
		{ get { return (b - a).magnitude; } }
		public Vector2 direction
		{ get { return (b - a).normalized; } }
		public Vector2 tangent
		{ get {
			Vector2 d = direction;
			return new Vector2( -d.y, d.x );
		} }
	}

	//side jut jagginess chance as a function of zero-offset distance from middle	
	protected List<Line> CreateBolt( System.Random random = null )
	{
		if ( random == null )
		{
			random = new System.Random ( 1648915044 );
		}

		List<Line> bolt_lines = new List<Line>();
		
		Vector2 direction = Vector2.up;
		Vector2 tangent = Vector2.right;
		float num_segments = m_num_intervals;

		List<float> offsets = new List<float>();
		
		// Offsets are the sorted y positions of the bolt's joints: fixed ends at -0.5 and 0.5 with
		// m_num_intervals random points between, giving m_num_intervals+1 segments.
		offsets.Add( -0.5f );
		for ( int i=0; i<num_segments; i++ )
		{
			offsets.Add( (float)random.NextDouble() - 0.5f );
		}
		offsets.Add( 0.5f );
		
		offsets.Sort();
		
		Vector2 cur_pos = Vector2.up * offsets[0];
		float last_offset = 0f;
		for ( int i=1; i<offsets.Count; i++ )
		{
			float cur_offset = offsets[i];

			// With 10 intervals, jaggedness 0.18 and a 0.2 gap, the factor is 0.36, so the next
			// sideways offset keeps only 36% of its random move away from the previous one.
			float jaggedness_factor = Mathf.Clamp( num_segments * m_jaggedness * ( cur_offset - offsets[i-1] ), 0f, 1f );

			// Within 0.1 of either end the sideways offset shrinks linearly to zero, pinning the
			// tips to the centre line; at 0.45 the factor is 0.5.
			float tapering_factor = ( Mathf.Abs( cur_offset ) > 0.4f ) ? 10f * ( 0.5f - Mathf.Abs( cur_offset ) ) : 1f;

			float new_offset = Mathf.Lerp( -0.5f, 0.5f, (float)random.NextDouble() );
			new_offset -= (new_offset - last_offset) * (1.0f - jaggedness_factor);
			new_offset *= tapering_factor;

			Vector2 new_point = cur_offset*direction + new_offset*tangent;
			bolt_lines.Add( new Line( cur_pos, new_point ) );
			cur_pos = new_point;
			last_offset = new_offset;
		}

		return bolt_lines;
	}
}
