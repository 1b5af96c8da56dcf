/*
 * Offsets the camera each frame by the sum of all running shakes, each pairing a CameraShakeConfig
 * with its start time. Effects call the static AddShake, which reaches the scene's CameraShaker
 * through Instance. Update then samples every shake, drops finished ones and places the camera
 * relative to a base whose x depends on the large-HUD setting.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraShaker : MonoBehaviour
{
	private static CameraShaker _instance = null;

	public static CameraShaker Instance
	{
		get
		{
			// Found lazily by scene search when AddShake is called before Start has assigned the
			// instance.
			if (_instance == null)
			{
				_instance = FindObjectOfType<CameraShaker>();
			}
			
			return _instance;
		}
	}

	private List<ActiveShake>	m_active_shakes;

	private Vector3		m_initial_position;

	private class ActiveShake
	{
		public CameraShakeConfig	m_config;
		public float				m_start_time;

		/// <summary>
		/// Adds this shake's offset to delta and returns false once the shake has ended (age
		/// reaches 1) or has zero length, telling Update to drop it.
		/// </summary>
		public bool Apply( ref Vector3 delta )
		{
			if ( m_config.m_length == 0 )
			{
				return false;
			}
			
			// Age is normalised to 0..1, so a 0.5 second shake started at time 10 has age 0.4 at
			// time 10.2.
			float age = ( Time.time - m_start_time ) / m_config.m_length;
			if ( age >= 1.0f )
			{
				return false;
			}

			float scale = m_config.m_fall_off.Evaluate( age );

			delta.x += m_config.Sample( age, 0f ) * scale * m_config.m_x_scale;
			delta.y += m_config.Sample( age, 100f ) * scale * m_config.m_y_scale;

			return true;
		}
	}

	public static void AddShake( CameraShakeConfig config )
	{
		if ( config != null )
		{
			Instance.AddShakeInternal( config );
		}
	}

	void Start()
	{
		_instance = this;

		m_active_shakes = new List<ActiveShake>();
		m_initial_position = transform.position;
	}
	void Update()
	{
		Vector3 total_delta = Vector3.zero;

		m_initial_position.x = GameSettings.GetUseLargeHUD() ? 0f : -1.9f;

		// Accumulate contributions from all the active shakes
		int new_count = 0;
		// In-place compaction copies surviving shakes down to the front in their original order,
		// then the stale tail is removed in one call.
		for ( int i=0; i<m_active_shakes.Count; i++ )
		{
			if ( m_active_shakes[i].Apply( ref total_delta ) )
			{
				m_active_shakes[ new_count ] = m_active_shakes[i];
				new_count++;
			}
		}

		if ( new_count != m_active_shakes.Count )
		{
			m_active_shakes.RemoveRange( new_count, m_active_shakes.Count - new_count );
		}

		// Apply the effect(s)
		transform.position = m_initial_position + total_delta;
	}
	void AddShakeInternal( CameraShakeConfig config )
	{
		// Shakes requested before Start creates the list are silently dropped.
		if ( m_active_shakes == null )
		{
			return;
		}
		
		ActiveShake shake	= new ActiveShake();
		shake.m_config		= config;
		shake.m_start_time	= Time.time;
		
		m_active_shakes.Add( shake );
	}
}
