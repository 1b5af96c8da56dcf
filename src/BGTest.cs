/*
 * Drives a layered background in one of two modes, chosen by the GameSettings background flag.
 * High-quality quads get gradient, noise and distortion parameters from the selected
 * BGRendererConfig. Low-quality quads only show that config's pre-rendered texture. Rebuild
 * gathers the quads from their containers and switches the containers and the colour-correction
 * component. Update re-runs it when the flag or m_current_config changes, then pushes material
 * parameters every frame through the active mode's method. Both modes share one singularity timer
 * that animates three material values from curves.
 */
using UnityEngine;
using System.Linq;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
public class BGTest : MonoBehaviour {

	private GameObject[] m_low_quality_quads = new GameObject[0];
	private GameObject[] m_high_quality_quads = new GameObject[0];

	public GameObject m_low_quality_quad_container;
	public GameObject m_high_quality_quad_container;

	public Camera m_camera;
	/// <summary>
	/// Index into m_configs; a value outside its range skips every config-driven material and
	/// colour-curve update.
	/// </summary>
	public BGRendererConfig[] m_configs;
	public int m_current_config;
	public int m_num_layers = 32;

	public Camera m_distortNoiseCamera;
	public Camera m_colourNoiseCamera;
	public GameObject m_distortNoiseQuad;
	public GameObject m_colourNoiseQuad;

	public Texture2D m_prerendered_noise_lactwo_pershalf = null;

	public float m_singularity_length = 5.0f ;
	public bool m_singularity_playing = false ;
	public AnimationCurve m_singularity_max_curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	public AnimationCurve m_singularity_min_curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	public AnimationCurve m_singularity_darken_curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	public float m_singularity_time = 0.0f ;

	float m_editor_last_update = 0.0f ;
	/// <summary>
	/// Frames left in which Update calls RenderNoiseImmediate; Rebuild sets it to 3 in high-quality
	/// mode and 0 in low-quality mode.
	/// </summary>
	int m_regenerate_noise_count = 1;
	/// <summary>
	/// Config index last handled by Update; -1 matches no valid index, so the next Update rebuilds
	/// and copies colour curves.
	/// </summary>
	int m_last_rendered_config = -1;

	ColorCorrectionCurves m_curves;

	public void OnEnable()
	{
		m_last_rendered_config = -1;
		m_editor_last_update = Time.realtimeSinceStartup ;
		m_regenerate_noise_count = 1;

		m_camera.enabled = true;

		// Fetched before Rebuild, which enables or disables this component by mode; every use
		// checks it for null.
		m_curves = m_camera.GetComponent<ColorCorrectionCurves> ();

		Rebuild () ;
	}

	void OnQualitySettingsChanged()
	{
		Rebuild () ;
	}

	/// <summary>
	/// True when GameSettings asks for a low-quality background; Update compares it with the live
	/// setting to detect a change.
	/// </summary>
	bool m_low_quality_mode ;

	public void Rebuild()
	{
		// The arrays are refilled from the containers' current children in transform order, so
		// quads added or removed since the last call are picked up.
		m_high_quality_quads = new GameObject[m_high_quality_quad_container.transform.childCount] ;
		m_low_quality_quads = new GameObject[m_low_quality_quad_container.transform.childCount] ;
		int i = 0 ;
		foreach( Transform t in m_high_quality_quad_container.transform )
		{
			m_high_quality_quads[i] = t.gameObject ;
			i++ ;
		}
		i = 0 ;
		foreach( Transform t in m_low_quality_quad_container.transform )
		{
			m_low_quality_quads[i] = t.gameObject ;
			i++ ;
		}

		m_low_quality_mode = !GameSettings.GetHighQualityBackground () ;

		if( m_low_quality_mode )
		{
			// Low-quality mode regenerates no noise and turns colour correction off along with the
			// high-quality container.
			m_regenerate_noise_count = 0 ;
			m_low_quality_quad_container.SetActive( true ) ;
			m_high_quality_quad_container.SetActive( false ) ;
			if( m_curves != null )
				m_curves.enabled = false;
		}
		else
		{
			m_regenerate_noise_count = 3 ;
			m_low_quality_quad_container.SetActive( false ) ;
			m_high_quality_quad_container.SetActive( true ) ;
			if( m_curves != null )
				m_curves.enabled = true;
		}
	}

	public void Update()
	{
		// Rebuild when the setting no longer matches the mode chosen by the last Rebuild.
		if ( m_low_quality_mode != !GameSettings.GetHighQualityBackground() )
		{
			Rebuild();
		}
		float delta_t = 0 ;

		if (Application.isPlaying)
		{
			delta_t = Time.deltaTime;
		}
		else
		{
			// Outside play mode the step is real time since the last editor update, capped at 1/60
			// s so a long editor pause advances the singularity by at most one frame.
			delta_t = Mathf.Min ( Time.realtimeSinceStartup - m_editor_last_update, 1.0f/60.0f ) ;
			m_editor_last_update = Time.realtimeSinceStartup ;
		}

		// A config change rebuilds, which also resets the noise counter, and copies the new
		// config's colour curves.
		if (m_current_config != m_last_rendered_config) {
			Rebuild();
			UpdateColourCurves();
		}
		if (m_regenerate_noise_count > 0) {
			RenderNoiseImmediate ();
			m_regenerate_noise_count--;
		}

		if (m_low_quality_mode)
		{
			UpdateLowQualityMaterialParameters (delta_t);
		}
		else
		{
			UpdateHighQualityMaterialParameters (delta_t);
		}

		m_last_rendered_config = m_current_config;
	}

	public void UpdateHighQualityMaterialParameters( float delta_t )
	{
		if( m_singularity_playing )
		{
			m_singularity_time += delta_t ;
			// On reaching the length the animation stops, the timer returns to 0 and all three
			// singularity values are zeroed.
			if( m_singularity_time >= m_singularity_length )
			{
				m_singularity_playing = false ;
				m_singularity_time = 0.0f ;
				for (int i = 0 ; i < m_high_quality_quads.Length ; ++i)
				{
					// In play mode .material gives each renderer its own instance; in the editor
					// sharedMaterial edits the material asset instead of creating instances.
					Material mat = Application.isPlaying ? m_high_quality_quads[i].GetComponent<Renderer>().material : m_high_quality_quads[i].GetComponent<Renderer>().sharedMaterial ;
					mat.SetFloat( "_SingularityMin", 0.0f ) ;
					mat.SetFloat( "_SingularityMax", 0.0f ) ;
					mat.SetFloat( "_SingularityDarken", 0.0f ) ;
				}
			}
			else
			{
				// Normalised progress in [0, 1): with length 5 and time 2.5, delta is 0.5 and each
				// curve is evaluated at 0.5.
				float delta = m_singularity_time / m_singularity_length ;
				for (int i = 0 ; i < m_high_quality_quads.Length ; ++i)
				{
					Material mat = Application.isPlaying ? m_high_quality_quads[i].GetComponent<Renderer>().material : m_high_quality_quads[i].GetComponent<Renderer>().sharedMaterial ;
					mat.SetFloat( "_SingularityMin", m_singularity_min_curve.Evaluate( delta ) ) ;
					mat.SetFloat( "_SingularityMax", m_singularity_max_curve.Evaluate( delta ) ) ;
					mat.SetFloat( "_SingularityDarken", m_singularity_darken_curve.Evaluate( delta ) ) ;
				}
			}
		}

		if (m_current_config >= 0 && m_current_config < m_configs.Length)
		{
			BGRendererConfig config = m_configs [m_current_config];
			for (int i = 0 ; i < m_high_quality_quads.Length ; ++i)
			{
				Material mat = Application.isPlaying ? m_high_quality_quads[i].GetComponent<Renderer>().material : m_high_quality_quads[i].GetComponent<Renderer>().sharedMaterial ;
				mat.SetTexture ("_Gradient", config.m_gradient);

				// Colour and distortion noise sample the same pre-rendered texture; only their
				// frequency, persistence and lacunarity values come separately from the config.
				mat.SetTexture ("_ColourNoise", m_prerendered_noise_lactwo_pershalf);
				mat.SetTexture ("_DistortNoise", m_prerendered_noise_lactwo_pershalf);

				mat.SetFloat ("_DistortNoiseFrequency", config.m_distortion_noise.m_frequency);
				mat.SetFloat ("_DistortNoisePersistance", config.m_distortion_noise.m_persistance);
				mat.SetFloat ("_DistortNoiseLacunarity", config.m_distortion_noise.m_lacunarity);

				mat.SetFloat ("_ColourNoiseFrequency", config.m_colour_noise.m_frequency);
				mat.SetFloat ("_ColourNoisePersistance", config.m_colour_noise.m_persistance);
				mat.SetFloat ("_ColourNoiseLacunarity", config.m_colour_noise.m_lacunarity);

				mat.SetFloat ("_DistortNoiseMagnitude", config.m_distortion_magnitude);
				mat.SetFloat ("_DistortSpeed", config.m_distortion_speed);
				mat.SetFloat ("_ColourSpeed", config.m_colour_speed);

			}
		}

	}

	/// <summary>
	/// Same singularity handling and shared timer as the high-quality path, applied to the
	/// low-quality quads; the config then only supplies the _Background texture.
	/// </summary>
	public void UpdateLowQualityMaterialParameters( float delta_t )
	{
		if( m_singularity_playing )
		{
			m_singularity_time += delta_t ;
			if( m_singularity_time >= m_singularity_length )
			{
				m_singularity_playing = false ;
				m_singularity_time = 0.0f ;
				for (int i = 0 ; i < m_low_quality_quads.Length ; ++i)
				{
					Material mat = Application.isPlaying ? m_low_quality_quads[i].GetComponent<Renderer>().material : m_low_quality_quads[i].GetComponent<Renderer>().sharedMaterial ;
					mat.SetFloat( "_SingularityMin", 0.0f ) ;
					mat.SetFloat( "_SingularityMax", 0.0f ) ;
					mat.SetFloat( "_SingularityDarken", 0.0f ) ;
				}
			}
			else
			{
				float delta = m_singularity_time / m_singularity_length ;
				for (int i = 0 ; i < m_low_quality_quads.Length ; ++i)
				{
					Material mat = Application.isPlaying ? m_low_quality_quads[i].GetComponent<Renderer>().material : m_low_quality_quads[i].GetComponent<Renderer>().sharedMaterial ;
					mat.SetFloat( "_SingularityMin", m_singularity_min_curve.Evaluate( delta ) ) ;
					mat.SetFloat( "_SingularityMax", m_singularity_max_curve.Evaluate( delta ) ) ;
					mat.SetFloat( "_SingularityDarken", m_singularity_darken_curve.Evaluate( delta ) ) ;
				}
			}
		}

		for (int i = 0 ; i < m_low_quality_quads.Length ; ++i)
		{
			// With an index outside m_configs, the quads keep whatever _Background they already
			// had.
			if (m_current_config >= 0 && m_current_config < m_configs.Length)
			{
				BGRendererConfig config = m_configs [m_current_config];
				Material mat = Application.isPlaying ? m_low_quality_quads[i].GetComponent<Renderer>().material : m_low_quality_quads[i].GetComponent<Renderer>().sharedMaterial ;
				mat.SetTexture ("_Background", config.m_pre_rendered_texture);
			}
		}

	}

	/// <summary>
	/// Copies the current config's red, green, blue and saturation curves into the camera's
	/// ColorCorrectionCurves and calls UpdateParameters so the effect uses them; does nothing for
	/// an out-of-range index or a missing component.
	/// </summary>
	public void UpdateColourCurves()
	{
		if (m_current_config >= 0 && m_current_config < m_configs.Length)
		{
			BGRendererConfig config = m_configs [m_current_config];

			if( m_curves != null )
			{
				m_curves.redChannel = config.m_colcorrect_red;
				m_curves.greenChannel = config.m_colcorrect_green;
				m_curves.blueChannel = config.m_colcorrect_blue;
				m_curves.saturation = config.m_colcorrect_saturation;
				m_curves.UpdateParameters () ;
			}
		}
	}

	void CreateNoiseRenderTargets()
	{
	}

	void RenderNoiseImmediate()
	{
	}

	public void SaveNoise()
	{
	}
}
