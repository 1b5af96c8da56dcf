/*
 * Drives a lightning sprite's shader each time it renders, cycling through 16 frames packed as
 * four texture columns of four colour channels. The frame number picks a column for the UV window
 * and a channel through the colour mask. Scale, colour and bloom are passed in through a
 * MaterialPropertyBlock.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightningTextureAnimate : MonoBehaviour
{
	public int m_num_slices = 4;
	public int m_current_frame = 0;

	public float m_thickness = 8f;
	public float m_bloom = 0f;

	public Color m_color = Color.cyan;//white

	public float m_base_x_scale = 1f;
	public float m_base_y_scale = 1f;

	private void OnWillRenderObject()
	{
		m_current_frame = Time.frameCount % 16;

		float x_scale = m_base_x_scale * Mathf.Abs( transform.localScale.x ) * 4f / 16f;
		float y_scale = m_base_y_scale * Mathf.Abs( transform.localScale.y );
		y_scale = Mathf.Min( y_scale, 1f );

		// Frame 9 gives column 2, so the UVs span 0.5 to 0.75, and mask index 1 selects the green
		// channel.
		float uv_start_x = ( m_current_frame / 4 ) * 4f / 16f;
		float uv_end_x = uv_start_x + 4f / 16f;

		int mask_index = m_current_frame % 4;
		Vector4 color_mask = Vector4.zero;
		color_mask[ mask_index ] = 1f;

		MaterialPropertyBlock block = new MaterialPropertyBlock();
		// The x offset recentres the scaled window on its column; an x_scale of 0.5 shifts the
		// start left by 0.125.
		block.SetVector( "_UVOffsetAndScale", new Vector4( uv_start_x - (x_scale-0.25f)*0.5f, 0f, x_scale, y_scale ) );//( x, y, scale_x, scale_y )
		block.SetVector( "_UVBox", new Vector4( uv_start_x, 0f, uv_end_x, 1f ) );
		block.SetVector( "_ColorMask", color_mask );
		block.SetColor( "_Color", m_color );
		block.SetFloat( "_Bloom", m_bloom );
		GetComponent<Renderer>().SetPropertyBlock( block );
	}
}
