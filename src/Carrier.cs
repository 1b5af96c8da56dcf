/*
 * Drives a carrier enemy through a repeating cycle run from FixedUpdate: close to a set distance
 * from the gun, spin up for two seconds, launch swarmers in bursts of four, then withdraw beyond
 * the spawn distance. Each launched Swarmer keeps a reference to this carrier and calls
 * NotifySwarmerDestroyed when disabled, which raises killed. The withdraw stage ends only once
 * killed matches launched, so a new cycle waits until every swarmer counted in this one is gone.
 * Freezing or pushing the enemy overrides the cycle.
 */
using UnityEngine;

public class Carrier : MonoBehaviour
{
	enemy enemy_component;
	int stage; // 0 == move to launch distance, 1 == wind up, 2 == launch, 3 == move to despawn distance
	float last_launch_time;
	/// <summary>
	/// Swarmers spawned in the current cycle; compared against launch_count and against killed.
	/// </summary>
	int launched;
	/// <summary>
	/// Swarmer disables reported back through NotifySwarmerDestroyed.
	/// </summary>
	int killed;

	float stage_start_time;

	public AudioClip spawn_sound;

	void OnEnable()
	{
		enemy_component = GetComponent<enemy>();
		enemy_component.destroy_when_off_screen = false; 
		stage = 0;

		StartStage(0);
	}

	/// <summary>
	/// The only place stage_start_time is set, so GetStageTime measures from the last call here.
	/// </summary>
	void StartStage(int _stage)
	{
		stage_start_time = Time.time;
		stage = _stage;
	}

	float GetStageTime()
	{
		return Time.time - stage_start_time;
	}

	void FixedUpdate()
	{
		if (enemy_component.is_frozen)
		{
			enemy_component.InterpolateTowardsFrozenVelocity();
			return;
		}

		if (enemy_component.IsPushed())
		{
			// Drops back to stage 0 without StartStage; stage 0 never reads the stage time, so the
			// old start time goes unused.
			stage = 0;
			return;
		}

		switch (stage)
		{
			case 0:
				if (MoveToLaunchDistance())
				{
					StartStage(1);
					enemy_component.velocity = Vector2.zero;
				}
				break;
			case 1:
				MoveToLaunchDistance();
				// Eases spin 5% per step toward launch_spin, keeping the current turning
				// direction.
				enemy_component.angular_velocity = Mathf.Lerp(enemy_component.angular_velocity, Mathf.Sign (enemy_component.angular_velocity) * enemy_component.settings.launch_spin, 0.05f);
				if (GetStageTime() > 2.0f)
				{
					last_launch_time = Time.time;
					// Swarmers still out from an earlier cycle stay counted, so their deaths do not
					// make up this cycle's.
					killed -= launched;
					launched = 0;
					StartStage(2);
				}
				break;
			case 2:
				MoveToLaunchDistance();
				enemy_component.angular_velocity = Mathf.Sign (enemy_component.angular_velocity) * enemy_component.settings.launch_spin;
				// For example, a launch_rate of 2 gives one burst every 0.5 s.
				float interval = 1.0f / enemy_component.settings.launch_rate;
				if (Time.time - last_launch_time > interval)
				{
					float m = 1.75f;
					
					// Four spawn points lie 1.75 local units out along each axis; each child moves
					// along the carrier's velocity at its point, so the spin sets its launch
					// direction.
					Vector3 p = transform.TransformPoint(m, 0.0f, 0.0f);
					GameObject child0 = game.SpawnEnemyImmediate(enemy_component.settings.child, p, 0.0f);
					child0.GetComponent<enemy>().starting_velocity = enemy_component.body.GetPointVelocity(p).normalized * enemy_component.settings.launch_speed_scale;
					// Set before activation so the swarmer can report back to this carrier when
					// disabled.
					child0.GetComponent<Swarmer>().carrier = this;
					child0.SetActive(true);

					Vector3 n = transform.TransformPoint(-m, 0.0f, 0.0f);
					GameObject child1 = game.SpawnEnemyImmediate(enemy_component.settings.child, n, 0.0f);
					child1.GetComponent<enemy>().starting_velocity = enemy_component.body.GetPointVelocity(n).normalized * enemy_component.settings.launch_speed_scale;
					child1.GetComponent<Swarmer>().carrier = this;
					child1.SetActive(true);

					Vector3 u = transform.TransformPoint(0.0f, m, 0.0f);
					GameObject child2 = game.SpawnEnemyImmediate(enemy_component.settings.child, u, 0.0f);
					child2.GetComponent<enemy>().starting_velocity = enemy_component.body.GetPointVelocity(u).normalized * enemy_component.settings.launch_speed_scale;
					child2.GetComponent<Swarmer>().carrier = this;
					child2.SetActive(true);

					Vector3 d = transform.TransformPoint(0.0f, -m, 0.0f);
					GameObject child3 = game.SpawnEnemyImmediate(enemy_component.settings.child, d, 0.0f);
					child3.GetComponent<enemy>().starting_velocity = enemy_component.body.GetPointVelocity(d).normalized * enemy_component.settings.launch_speed_scale;
					child3.GetComponent<Swarmer>().carrier = this;
					child3.SetActive(true);
					
					SFX.PlayGameClip(spawn_sound, 0.0f);

					last_launch_time = Time.time;
					launched += 4;
				}

				// Bursts add four at a time, so a launch_count of 10 stops after three bursts with
				// 12 launched.
				if (launched >= enemy_component.settings.launch_count)
					StartStage(3);

				break;
			case 3:
				MoveToEscapeDistance();
				// Requires at least five seconds of retreat and every counted swarmer reported
				// gone.
				if (GetStageTime() > 5.0f && killed == launched)
					StartStage(0);
				break;
		}
	}

	bool MoveToLaunchDistance()
	{
		Vector3 gun_pos = gun.instance.transform.position;
		Vector2 gun_pos2d = new Vector2(gun_pos.x, gun_pos.y);
		Vector2 position = enemy_component.body.position;
		// The target lies on the gun-to-carrier line at launch_distance from the gun: gun at
		// origin, carrier at (10,0), distance 6 gives (6,0).
		Vector2 target = gun_pos2d + (position - gun_pos2d).normalized * enemy_component.settings.launch_distance;
		Vector2 to_target = target - enemy_component.body.position;
		// Velocity eases 1% per step toward base speed; arrival means within 0.5 units of the
		// target.
		enemy_component.body.velocity = Vector2.Lerp(enemy_component.body.velocity, to_target.normalized * enemy_component.settings.GetBaseSpeed(), 0.01f);

		return to_target.magnitude < 0.5f;
	}

	void MoveToEscapeDistance()
	{
		Vector3 gun_pos = gun.instance.transform.position;
		Vector2 gun_pos2d = new Vector2(gun_pos.x, gun_pos.y);
		Vector2 position = enemy_component.body.position;
		// Same steering, aimed at 1.25 times the spawn distance; there is no arrival test, since
		// stage 3 ends on time and kills.
		Vector2 target = gun_pos2d + (position - gun_pos2d).normalized * (game.Instance.enemy_spawn_dist * 1.25f);
		Vector2 to_target = target - enemy_component.body.position;
		enemy_component.body.velocity = Vector2.Lerp(enemy_component.body.velocity, to_target.normalized * enemy_component.settings.GetBaseSpeed(), 0.01f);
	}

	public void NotifySwarmerDestroyed()
	{
		killed ++;
	}

}
