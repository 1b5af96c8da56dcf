/*
 * Stops the spawn particles and starts the trail particles when the finish animation starts, and
 * skips either system that is unassigned.
 */
using UnityEngine;

public class ComboDot : MonoBehaviour
{
	public ParticleSystem m_spawn_particles;
	public ParticleSystem m_trail_particles;

	// Callbacks
	public void OnFinishAnimationStart()
	{
		if (m_spawn_particles != null)
		{
			m_spawn_particles.Stop();
		}

		if (m_trail_particles != null)
		{
			m_trail_particles.Play();
		}
	}
}
