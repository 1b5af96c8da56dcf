/*
 * Restarts the object's Animation each time it is enabled. When m_destroy_when_finished is set, it
 * also polls roughly four times a second until that animation stops, then returns the object to
 * Pools. Awake caches the Animation and the wait object, and OnEnable resets the playback fields
 * on every reuse of the pooled object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BGInteractEffect : MonoBehaviour
{
	public bool m_is_playing = false;
	public float m_time = 0f;
	public bool m_play_on_awake = true;
	public AnimationCurve m_swell_curve = AnimationCurve.Linear ( 0, 0, 1, 1 );
	public float m_max_radius = 1f;
	public float m_length = 1f;
	public bool m_destroy_when_finished = false;

	Transform m_sprite = null;//inner sprite that contains the animation
	Animation m_animation;

	private WaitForSeconds m_wait;

	public void Awake ()
	{
		m_sprite = transform.Find ( "Sprite" );
		m_animation = GetComponent<Animation>();
		
		// The polling interval falls somewhere between 0.24 and 0.26 seconds per instance.
		m_wait = new WaitForSeconds( 0.25f + Random.Range( -0.01f, 0.01f ) );//fixed a race condition by randomising this. Probably quite wasteful.
	}
	public void OnEnable ()
	{
		m_is_playing = m_play_on_awake;
		m_time = 0f;

		m_sprite = transform.Find ( "Sprite" );

		// Relies on Awake having cached m_animation, which Unity guarantees by calling Awake
		// before the first OnEnable.
		m_animation.Play();

		if ( m_destroy_when_finished )
		{
			StartCoroutine( DieAfterAnimStops() );
		}
	}
	IEnumerator DieAfterAnimStops ()
	{
		while ( true )
		{
			yield return m_wait;	
			if ( !m_animation.isPlaying )
			{
				// Hands the object back to the pool rather than destroying it, so OnEnable runs
				// again on the next allocation.
				Pools.Free( gameObject );
				break;
			}
		}
	}
}
