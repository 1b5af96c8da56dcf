using UnityEngine;

/// <summary>
/// Homes on its owner's body spawn pivot and reports arrival and removal to the owner.
/// </summary>
public class BossBigGunOrb : MonoBehaviour {

	public BossBigGun m_owner;
	private enemy m_enemy_component;
	
	// Initialise
	void OnEnable()
	{
		m_enemy_component = GetComponent<enemy>();
		// Faces along the starting velocity set by the spawner before SetActive.
		transform.rotation = Quaternion.FromToRotation(Vector3.up, new Vector3(m_enemy_component.starting_velocity.x, m_enemy_component.starting_velocity.y));
	}

	// Update is called once per frame
	void Update () {
		if (m_enemy_component.is_frozen)
		{
			m_enemy_component.InterpolateTowardsFrozenVelocity();
		}
		else
		{
			// Always move towards the boss
			Vector2 dir = (Vector2)m_owner.m_body_spawn_pivot.transform.position - m_enemy_component.body.position;
			// Keeps the starting speed but turns towards the boss.
			m_enemy_component.InterpolateTowardsVelocity(dir.normalized * m_enemy_component.starting_velocity.magnitude, 0.1f);

			// Face the direction of travel
			if (m_enemy_component.velocity.sqrMagnitude > 0.001f)
				transform.rotation = Quaternion.FromToRotation(Vector3.up, new Vector3(m_enemy_component.velocity.x, m_enemy_component.velocity.y));

			// Check for proximity against boss spawn pivot
			if (dir.magnitude < 0.5f)
			{
				m_owner.OnOrbReachedBody(this);
			}
			
		}

	}
	
	void OnDisable()
	{
		// Runs on every disable, whether shot or collected, and needs m_owner set.
		m_owner.OnOrbDestroyed(this);
	}
}
