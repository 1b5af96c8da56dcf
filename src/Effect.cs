using UnityEngine;
using System.Collections;

/// <summary>
/// Pooled one-shot effect: each enable plays sound, spawns an optional background effect, shakes
/// the camera, and frees itself when its particles stop, or at once if it has none.
/// </summary>
public class Effect : MonoBehaviour
{
	public CameraShakeConfig	m_camera_shake;
	public AudioClip[]			m_audio_clips;
	public string				m_sound_id;

	public GameObject			m_bg_interact_prefab;

	private Vector3 m_initial_pos;
	public bool m_die_when_particles_finished = true;

	ParticleSystem m_particle_system = null;
	
	private WaitForSeconds m_wait;

	void Awake()
	{
		m_particle_system = GetComponentInChildren<ParticleSystem>();
		if ( m_particle_system != null )
		{
			//fixes the 'blitz' bombs dissapearing due to being enabled as they're alloc'd
			m_particle_system .Stop ();
			// Stop then Play restarts the system from a clean state as the pooled object comes
			// back into use.
			m_particle_system.Play ();//v4.1 floating damage text animation requires this, in stead of m_particle_system.Restart(). Waaa!
		}

		m_wait = new WaitForSeconds( 0.25f + Random.Range( -0.01f, 0.01f ) );//fixed a race condition by randomising this. Probably quite wasteful - consider caching many seperate of these.
	}
	void OnEnable()
	{
		if ( m_particle_system != null )
		{
			// Awake runs only once per pooled object, so the time is rewound on every reuse here.
			m_particle_system.time = 0f;
		}

		if ( m_bg_interact_prefab != null )
		{
			Pools.Alloc( m_bg_interact_prefab, transform.position, Quaternion.identity, Pools.AllocFlags.ACTIVATE );
		}

		// Play a sound effect
		SFX.PlayGameClip( m_audio_clips, transform.position.x * SoundEffectConfig.s_pan_width_multipler );
		// Pan comes from world x scaled by a shared multiplier, so effects left of centre sound
		// left.
		SFX.Play( m_sound_id, transform.position.x * SoundEffectConfig.s_pan_width_multipler, SFX.EPlayFlags.NONE, -1f );

		// Shake the camera
		CameraShaker.AddShake( m_camera_shake );//for cage, layout, or ring explosions, r.OnEnable there

		if ( m_particle_system == null )
		{
			// Without a particle system there is nothing to wait for, so the object goes straight
			// back to the pool after its sound and shake.
			Pools.Free( gameObject );
		}

		if ( ( m_particle_system != null )&&( m_die_when_particles_finished ) )
		{
			StartCoroutine( DieAfterParticleStops() );
		}
	}
	System.Collections.IEnumerator DieAfterParticleStops()
	{
		while ( true )
		{
			yield return m_wait;	
			// The null check covers a particle system destroyed while the coroutine is still
			// waiting.
			if ( ( m_particle_system == null )||( m_particle_system.isStopped ) )
			{
				Pools.Free( gameObject );
				break;
			}
		}
	}
}
