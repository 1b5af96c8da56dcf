/*
 * An image effect that blends each frame with a half-resolution history to leave motion trails.
 * Two history textures alternate: each frame reads the one written on the previous frame,
 * composites it with the current frame through pass 2 of the motion shader into a full-size
 * temporary, and outputs that. The result is then written into the other history texture and the
 * index flips. CheckBlurBuffers rebuilds both histories whenever their size stops matching half
 * the source. If resources are unsupported, the frame is copied through unchanged.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
public class posteffects : PostEffectsBase
{	
	public Shader motionShader;

	private Material motionMaterial = null;

	private bool _enable_motion_blur = true;
	public bool enable_motion_blur
	{
		get
		{
			return _enable_motion_blur;
		}
		set
		{
			_enable_motion_blur = value;
		}
	}

	/// <summary>
	/// Index of the history buffer written this frame, always 0 or 1. The other one holds the
	/// previous frame's result.
	/// </summary>
	private int writeBlurBuffer = 0;
	private RenderTexture[] blurBuffers = new RenderTexture[2];

	public override bool CheckResources()
	{
		CheckSupport (false);

		motionMaterial = CheckShaderAndCreateMaterial (motionShader, motionMaterial);

		if (!isSupported)
			ReportAutoDisable ();
		return isSupported;
	}

	void CheckBlurBuffers (RenderTexture source)
	{
		// Example: a 1920×1080 source needs two 960×540 history textures. Any mismatch or missing
		// texture rebuilds both.
		int width = source.width / 2;
		int height = source.height / 2;

		bool different = false;

		if (blurBuffers == null)
		{
			different = true;
		}
		else if (blurBuffers.Length != 2)
		{
			different = true;
		}
		else
		{
			for ( int i = 0; i != blurBuffers.Length; i++ )
			{
				if (blurBuffers[i] == null || blurBuffers[i].width != width || blurBuffers[i].height != height)
					different = true;
			}
		}

		if ( different )
		{
			// Release if any
			if (blurBuffers != null)
			{
				for ( int i = 0; i != blurBuffers.Length; i++ )
				{
					if (blurBuffers[i] != null )
					{
						blurBuffers[i].Release();
						DestroyImmediate(blurBuffers[i]);
						blurBuffers[i] = null;
					}
				}
			}

			// Create
			blurBuffers = new RenderTexture[2];
			for ( int i = 0; i != blurBuffers.Length; i++ )
			{
				blurBuffers[i] = new RenderTexture (width, height, 0, RenderTextureFormat.Default);
				blurBuffers[i].Create();
			}
		}
	}

	// Frees the history buffers; CheckBlurBuffers makes them again on the next render.
	void OnDisable ()
	{
		if (blurBuffers != null)
			for ( int i = 0; i != blurBuffers.Length; i++ )
				DestroyImmediate(blurBuffers[i]);
	}

	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		if (CheckResources() == false)
		{
			Graphics.Blit (source, destination);
			return;
		}

		CheckBlurBuffers (source);

		RenderTextureFormat format = RenderTextureFormat.Default;

		RenderTexture scratch = RenderTexture.GetTemporary(source.width, source.height, 0, format);

		RenderTexture src = source;
		if (enable_motion_blur)
		{	
			motionMaterial.SetFloat("_Intensity", 0.25f);

			// Apply blur
			motionMaterial.SetTexture ("_ColorBuffer", src);
			// Reads the history written on the previous frame, while the current frame is bound as
			// _ColorBuffer.
			Graphics.Blit (blurBuffers[1-writeBlurBuffer], scratch, motionMaterial, 2); // BLUr

			src = scratch;
		}

		// final composite
		Graphics.Blit (src, destination);



		// update blur buffer
		blurBuffers[writeBlurBuffer].DiscardContents();
		// With blur off, this buffer is discarded and not refilled, so stale history is not
		// blended when blur is turned back on.
		if ( enable_motion_blur )
			Graphics.Blit (scratch, blurBuffers[writeBlurBuffer]);

		writeBlurBuffer = 1 - writeBlurBuffer;

		// The temporary is released after its copy into the history buffer, since that copy still
		// reads it.
		RenderTexture.ReleaseTemporary(scratch);
	}
}
