/*
 * Returns its object to the pool once its own or a child's particle system has stopped.
 */
using UnityEngine;

public class SelfDestructParticles : MonoBehaviour
{
	ParticleSystem ps;

	void Start()
	{
		ps = GetComponent<ParticleSystem>();
		if (ps == null)
			ps = GetComponentInChildren<ParticleSystem>();
	}

	void Update()
	{
		if (ps.isStopped)
			Pools.Free(gameObject);
	}
}
