using UnityEngine;
using System;

/// <summary>
/// Asset holding the background's noise, gradient and colour-correction settings.
/// </summary>
public class BGRendererConfig : ScriptableObject
{
	// Noise specification
	[Serializable]
	public class NoiseParams
	{
		public float m_frequency = 1.0f;
		public float m_persistance = 0.5f;
		public float m_lacunarity = 2.0f;

		// Constructor
		public NoiseParams()
		{
		}

		/// <summary>
		/// The parameterless constructor is kept as well, since Unity's serializer creates
		/// instances without arguments.
		/// </summary>
		public NoiseParams( float freq, float pers, float lac )
		{
			m_frequency = freq;
			m_persistance = pers;
			m_lacunarity = lac;
		}
	}

	// Noise used for distortion
	public NoiseParams m_distortion_noise = new NoiseParams(6.0f,0.5f,2.0f);

	// Noise used for colour
	public NoiseParams m_colour_noise = new NoiseParams(0.5f,0.5f,2.0f);

	// Magnitude of distortions in the noise
	public float m_distortion_magnitude = 0.15f;

	// Speed of distortions in the noise
	public float m_distortion_speed = 0.3f;

	// Speed of colour variation in the noise
	public float m_colour_speed = 0.01f;

	// The gradient to use to colourise the scene	
	public Texture2D m_gradient;

	// Colour correction/modification
	public float m_colcorrect_saturation = 1.0f;
	/// <summary>
	/// Linear 0..1 curves map each channel to itself, so by default colour correction leaves
	/// channels unchanged.
	/// </summary>
	public AnimationCurve m_colcorrect_red = AnimationCurve.Linear(0.0f,0.0f,1.0f,1.0f);
	public AnimationCurve m_colcorrect_green = AnimationCurve.Linear(0.0f,0.0f,1.0f,1.0f);
	public AnimationCurve m_colcorrect_blue = AnimationCurve.Linear(0.0f,0.0f,1.0f,1.0f);

	// Noise texture
	public Texture2D m_pre_rendered_texture;
}
