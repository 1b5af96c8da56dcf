/*
 * Passes the camera image through unchanged while also blitting it, optionally through a material,
 * into a render texture 1/32 the screen size, which is kept for other code to read.
 */
using UnityEngine;

public class UIDownsample : MonoBehaviour {

	public Material m_downsample_material;
	public RenderTexture m_target;

	void OnDestroy () {
		Destroy(m_target);
	}

	void OnRenderImage (RenderTexture src, RenderTexture dest) {

		int tw = src.width / 32;
		// Integer division truncates: 1920×1080 gives 60×33.
		int th = src.height / 32;

		if (m_target != null)
		{
			if (m_target.width != tw || m_target.height != th)
			{
				// Any size change, such as a resolution change, replaces the texture.
				m_target.Release();
				Destroy(m_target);
				m_target = null;
			}
		}

		if (m_target == null)
		{
			m_target = new RenderTexture(tw, th, 0, RenderTextureFormat.Default);
			m_target.Create();
		}
		m_target.DiscardContents ();

		if (m_downsample_material != null) {
			Graphics.Blit(src, m_target, m_downsample_material);
		}
		else
		{
			Graphics.Blit(src, m_target);
		}

		// The downsample goes only to m_target; the screen receives src unchanged.
		Graphics.Blit(src, dest);
	}	
}
