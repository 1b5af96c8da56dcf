/*
 * Spawns and animates a pooled explosion effect, scaling its glow and particle systems from a
 * radius and an ExplosionSettings asset. Create takes an object from Pools.Alloc, positions it,
 * sets the radius and audio strength, activates it, and then sets the rigidbody velocity.
 * Activation runs OnEnable, which resets the clock and, in play mode, calls Play to push scaled
 * particle settings and start the particles. Each Update measures elapsed time and reapplies the
 * glow size and colour. Once the lifetime passes, Update hands the object to Pools.Free. Outside
 * play mode a debug sprite shows the radius.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Explosion : MonoBehaviour
{
	/// <summary>
	/// Update runs Init itself if this is still false, so the clock and component references are
	/// set even when OnEnable has not run.
	/// </summary>
	private bool m_initialized = false;
	private Rigidbody2D m_body;
	private ParticleSystem m_edge_particle_system;
	private ParticleSystem m_glow_particle_system;
	private SpriteRenderer m_debug_sprite;
	private MeshRenderer m_glow;
	
	private float m_time;
	private float m_start_time;
	private float m_radius;
	private float m_effect_scale;
	
	/// <summary>
	/// Uses the real-time clock outside play mode, so elapsed time still moves while the editor is
	/// not playing.
	/// </summary>
	private float GetTime()
	{
		if (Application.isPlaying)
		{
			return Time.time;
		}
		else
		{
			return Time.realtimeSinceStartup;
		}
	}

    /// <summary>
    /// Returns null for a null prefab. The radius is set before SetActive because activation runs
    /// OnEnable and then Play, which reads m_radius to compute the effect scale.
    /// </summary>
    public static GameObject Create(GameObject explosion_prefab, Vector2 position, Quaternion rotation, Vector2 velocity = default(Vector2), float radius = 0.0f, int strength = 1)
	{		
		if (explosion_prefab == null)
			return null;

        GameObject explosion = Pools.Alloc(explosion_prefab);
		explosion.transform.position = position;
        explosion.transform.rotation = rotation;

        // Stays 1, so the full velocity is passed on, when the prefab has no Explosion component.
        float velocity_inheritance = 1.0f;

		Explosion component = explosion.GetComponent<Explosion>();
		if (component != null)
		{
			component.SetRadius(radius);

            velocity_inheritance = component.m_settings.m_velocity_inheritance;
        }

        ExplosionAudioTrigger audio_trigger = explosion.GetComponent<ExplosionAudioTrigger>();
		if (audio_trigger != null)
		{
			audio_trigger.m_strength = strength;
		}

        // do this last so none of the stuff on the explosion gets cleaned up before we have finished
        explosion.SetActive(true);

		Rigidbody2D explosion_body = explosion.GetComponent<Rigidbody2D>();
		if (explosion_body != null)
		{
			// Example: a velocity of (4, 0) with an inheritance of 0.5 gives the body (2, 0).
			explosion_body.velocity = velocity * velocity_inheritance;
        }

        return explosion;
    }

	public static GameObject Create(GameObject explosion_prefab, Vector2 position, Vector2 velocity = default(Vector2), float radius = 0.0f, int strength = 1)
	{
		return Create(explosion_prefab, position, Quaternion.identity, velocity, radius, strength);
	}
	
	public ExplosionSettings m_settings;
		
	void FindComponents()
	{
		m_body = GetComponent<Rigidbody2D>();
		m_edge_particle_system = GetComponent<ParticleSystem>();
		m_debug_sprite = Utils.FindChildWithComponent<SpriteRenderer>( transform, "debugsprite" );
		m_glow = Utils.FindChildWithComponent<MeshRenderer>( transform, "glow" );
		m_glow_particle_system = Utils.FindChildWithComponent<ParticleSystem>( transform, "glowparticles" );
	}

	void Init()
	{
		FindComponents();
	
		m_start_time = GetTime();
		m_time = 0.0f;
		m_initialized = true;
	}
	
	void OnEnable()
	{
		Init();
		if (Application.isPlaying)
			Play();
	}
	
	/// <summary>
	/// Outside play mode the component references are looked up again on every call before the glow
	/// is sized.
	/// </summary>
	void Apply()
	{
		if (!Application.isPlaying)
            FindComponents();

        if (m_settings != null)
        {
			m_effect_scale = m_radius * m_settings.m_scale_multiplier;
        
			if (m_glow != null)
			{	
				float glow_time_t = GetGlowT();
				
				float glow_rad_t = m_settings.m_glow_radius_curve.Evaluate(glow_time_t);
				float glow_alpha_t = m_settings.m_glow_alpha_curve.Evaluate(glow_time_t);
                                
				// Example: radius 2 and scale multiplier 1 give an effect scale of 2. At 2 s with
				// a glow length of 4, t is 0.5. The default linear curves give a radius t of 0.5,
				// so Lerp(1, 10, 0.5) = 5.5, times 2^1 = 11. The alpha is halved.
				float glow_rad = Mathf.Lerp(m_settings.m_glow_min_rad, m_settings.m_glow_max_rad, glow_rad_t) * Mathf.Pow(m_effect_scale, m_settings.m_glow_radius_feedin);


				MaterialPropertyBlock mpb = new MaterialPropertyBlock();
				m_glow.GetPropertyBlock(mpb);
				Color c = m_settings.m_glow_colour;
				c.a *= glow_alpha_t;
				mpb.SetColor("_Color", c);
				m_glow.SetPropertyBlock(mpb);
				
				m_glow.transform.localScale = Vector3.one * (glow_rad);
			}
			
			if (m_debug_sprite != null)
			{
				if (!Application.isPlaying)
				{
					m_debug_sprite.gameObject.SetActive(true);
                    m_debug_sprite.transform.localScale = Vector3.one * m_radius * 2.0f;
				}
				else
					m_debug_sprite.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Restarts the clock so that a reused pooled object begins its glow and lifetime from zero.
	/// </summary>
	void Play()
	{	
		m_start_time = GetTime();
		m_time = 0.0f;
		
		if (m_settings != null)
		{
			m_effect_scale = m_radius * m_settings.m_scale_multiplier;
			if (m_edge_particle_system != null)
			{
				m_settings.m_edge_particle_settings.Apply(m_edge_particle_system, m_effect_scale);
			}
			if (m_glow_particle_system != null)
			{
				m_settings.m_glow_particle_settings.Apply(m_glow_particle_system, m_effect_scale);
			}
		}

		Apply();

		GetComponent<ParticleSystem>().Play();
	}
	
	void Update()
	{
		if (!m_initialized)
		{
			Init();
		}
	
		m_time = GetTime() - m_start_time;
		
		Apply();
		
		// Freeing happens only in play mode and only when settings exist, so an explosion in the
		// editor stays in the scene.
		if ( Application.isPlaying && m_settings!=null && m_time > m_settings.m_lifetime)
		{
			Pools.Free( gameObject );								
		}
	}
	
	public float GetGlowT()
	{
		if (m_settings == null)
			return 0.0f;

		// Maps elapsed time into 0..1 over m_glow_length and holds at 1 afterwards.
		return Mathf.Clamp01( m_time / m_settings.m_glow_length );
    }
	
	public void SetRadius( float r )
	{
		m_radius = r;
	}

	float CalcFeedin( float feedin )
	{
		return Mathf.Pow( m_effect_scale, feedin );
	}

    public void EditorPlay()
    {
        Play();
    }
}
