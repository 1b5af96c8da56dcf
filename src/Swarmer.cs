/*
 * Steers a swarmer enemy toward the gun after a one-second delay. When disabled, it tells its
 * carrier, so the carrier can count the swarmer as gone.
 */
using UnityEngine;

public class Swarmer : MonoBehaviour
{
	enemy enemy_component;
	float m_create_time;
	public Carrier carrier;

	void OnEnable()
	{
		enemy_component = GetComponent<enemy>();
		enemy_component.destroy_when_off_screen = false;
		m_create_time = Time.time;
	}

	void FixedUpdate()
	{
		if (enemy_component.is_frozen)
		{
			GetComponent<Rigidbody2D>().velocity = Vector2.Lerp(GetComponent<Rigidbody2D>().velocity, Vector2.zero, 0.1f);
			return;
		}

		// For the first second, the launch velocity carries it unchanged.
		if (Time.time - m_create_time < 1.0f)
			return;

		Vector3 gun_pos = gun.instance.transform.position;
		Vector2 v = GetComponent<Rigidbody2D>().position - new Vector2(gun_pos.x, gun_pos.y);
		// Within 0.1 units of the gun, it stops steering rather than normalize a near-zero vector.
		if (v.sqrMagnitude > 0.01f)
		{
			GetComponent<Rigidbody2D>().velocity = Vector2.Lerp(GetComponent<Rigidbody2D>().velocity, -v.normalized * enemy_component.settings.swarm_speed, 0.01f);
		}
	}

	void OnDisable()
	{
		if (carrier != null)
			carrier.NotifySwarmerDestroyed();
	}
}
