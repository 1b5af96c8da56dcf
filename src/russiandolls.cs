/*
 * Adds two doll behaviours to an enemy. Both bleed off velocity while frozen and otherwise home on
 * the gun. The big doll then splits into four of its configured child once a timer, started when
 * it is first on screen after spawning, runs out, or once it comes close enough to the gun.
 */
using UnityEngine;

public class russiandollbig : MonoBehaviour {
	public GameObject small_prefab;
	public GameObject split_effect;

	private float create_time;
	private enemy enemy;

	private void Awake() {
		enemy = GetComponent<enemy>();
	}

	private void OnEnable() {
		create_time = 0;
	}

	private void Update() {
		if (enemy.is_frozen) {
			enemy.InterpolateTowardsFrozenVelocity();
		} else {
			enemy.DoHomingBehaviour();

			if (enemy.been_visible && enemy.spawn_time <= 0.0f) {
				// Zero means the timer has not started. A negative split_time or split_distance
				// turns off that trigger.
				if (create_time == 0) {
					create_time = Time.time;
				} else if (enemy.settings.split_time >= 0 && (Time.time - create_time) > enemy.settings.split_time ||
						   enemy.settings.split_distance >= 0 && (transform.position - gun.instance.transform.position).magnitude <= enemy.settings.split_distance) {
					Split();
				}
			}
		}
	}

	public void Split() {
		// Children spawn at local offsets of ±0.25 on both axes, each with the parent's velocity
		// at that point plus 2 units per second outward.
		for (int x = -1; x <= 1; x += 2) {
			for (int y = -1; y <= 1; y += 2) {
				Vector3 offset = new Vector3(x * 0.25f, y * 0.25f, 0);
				Vector3 new_pos = transform.TransformPoint(offset);
				Vector2 a = new Vector2(transform.position.x, transform.position.y);
				Vector2 b = new Vector2(new_pos.x, new_pos.y);
				Vector2 vel = enemy.body.GetPointVelocity(b);

				GameObject obj = game.SpawnEnemyImmediate(enemy.settings.child, b, 0.0f);
				obj.GetComponent<enemy>().starting_velocity = vel + (b - a).normalized * 2.0f;
				obj.GetComponent<enemy>().starting_angular_velocity = enemy.angular_velocity;
				obj.SetActive(true);
			}
		}

		Explosion.Create(split_effect, transform.position, Vector2.zero, 0.0f);
		Pools.Free(gameObject);
	}
}

public class russiandollsmall : MonoBehaviour {
	enemy enemy_component;

	private void OnEnable() {
		enemy_component = GetComponent<enemy>();
	}

	private void Update() {
		if (enemy_component.is_frozen) {
			enemy_component.InterpolateTowardsFrozenVelocity();
		} else {
			enemy_component.DoHomingBehaviour();
		}
	}
}
