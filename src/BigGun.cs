/*
 * Drives an enemy that parks at launch_distance from the gun, then turns its barrel and fires
 * child enemies at the gun on times aligned to the launch phase. OnEnable must run first, since it
 * caches the enemy component and barrel that every other method uses. FixedUpdate steers in stage
 * 0 through MoveToLaunchDistance and aims and fires in stage 1, dropping back to stage 0 whenever
 * NeedCorrection finds drift. m_last_fire_time also drives a 0.4 s recoil of the barrel.
 */
using UnityEngine;

public class BigGun : MonoBehaviour
{
    public UnityEngine.AudioClip fire_sound;
    public float m_barrel_spawn_offset = 3.5f;

    enemy			    m_enemy_component;
    GameObject			m_barrel;

    int				    m_stage;
    float				m_last_fire_time;
    float				m_next_fire_time;
    float				m_inital_barrel_scale;

	void OnEnable ()
    {
        m_enemy_component = GetComponent<enemy>();
        m_enemy_component.destroy_when_off_screen = false;
       
        m_barrel = transform.FindChild("Barrel").gameObject;
        m_inital_barrel_scale = m_barrel.transform.localScale.x;

        m_stage = 0;
        m_last_fire_time = 0;
        m_next_fire_time = CalculateNextLaunchTime(1f);

        m_enemy_component.OrientTowardsGun(360f);
        m_enemy_component.starting_angular_velocity = 0;
        m_enemy_component.starting_velocity = Vector2.zero;
    }

    /// <summary>
    /// Returns the first launch-phase boundary at or after now plus delay. Example: Time.time 10,
    /// delay 1, offset 0.5, interval 2 gives 11, 10.5, 5.25, ceil 6, 12, then 12.5; a time already
    /// on a boundary is kept by the ceiling.
    /// </summary>
    float CalculateNextLaunchTime(float delay = 0)
    {
        float time = Time.time + delay; //add delay to time to calculate next
        time -= m_enemy_component.settings.launch_phase_offset; //apply the interval offset
        time /= m_enemy_component.settings.GetLaunchPhaseInterval(); //divide it by the interval to get the time stage
        time = Mathf.Ceil(time); //round it up to the nearest time stage
        time *= m_enemy_component.settings.GetLaunchPhaseInterval(); //get the stage's value in seconds
        time += m_enemy_component.settings.launch_phase_offset; //remove the interval offset from the value
        return time;
    }

    void FixedUpdate()
    {
        if(m_enemy_component.is_frozen)
        {
            m_enemy_component.InterpolateTowardsFrozenVelocity();
            return;
        }

        // NeedCorrection tolerates 1.5 units of drift while MoveToLaunchDistance only finishes
        // within 0.5, so once parked, small nudges don't send the body back to stage 0.
        if(NeedCorrection()) //always make sure that we are in correct position
            m_stage = 0;


        if (m_stage == 0)
        {
            // Recomputed every step while moving, so the first shot after arriving is at least one
            // second away and still lands on a phase boundary.
            m_next_fire_time = CalculateNextLaunchTime(1f);

            if (MoveToLaunchDistance())
                m_stage = 1;
        }
        else
        {
            m_enemy_component.InterpolateTowardsVelocity(Vector2.zero, 0.1f);

            m_barrel.transform.localScale = Vector3.Lerp(m_barrel.transform.localScale, Vector3.one * m_inital_barrel_scale, 0.1f);
            // Aiming and firing wait until the barrel scale, lerped 10% per step, is back within
            // 95% of the scale read in OnEnable.
            if (m_barrel.transform.localScale.x > 0.95f * m_inital_barrel_scale)
            {
                Vector3 to_gun = transform.position - gun.instance.transform.position;
                to_gun.z = 0;
                // to_gun points from the gun to this body, so the barrel's up axis turns away from
                // the gun, up to 10 degrees per step, and shots leave along -up toward it; a dot
                // above 0.99 means within about 8 degrees.
                m_barrel.transform.rotation = Quaternion.RotateTowards(m_barrel.transform.rotation, Quaternion.FromToRotation(Vector3.up, to_gun.normalized), 10f);

                if (Vector3.Dot(m_barrel.transform.up, to_gun.normalized) > 0.99f && Time.time > m_next_fire_time)
                {
                    TutorialManager.StartTutorial("ShieldRepel");
                    m_last_fire_time = Time.time;
                    m_next_fire_time = CalculateNextLaunchTime();
					// The child spawns m_barrel_spawn_offset units from the barrel on the gun side
					// and moves straight along -up at its own base speed with no spin; it is
					// activated only after its layer and motion are set.
					GameObject go = game.SpawnEnemyImmediate(m_enemy_component.settings.child, m_barrel.transform.position - m_barrel.transform.up * m_barrel_spawn_offset, 0);
                    go.layer = LayerMask.NameToLayer("EnemyBullet");
                    go.GetComponent<enemy>().starting_velocity = -m_barrel.transform.up * m_enemy_component.settings.child.GetBaseSpeed();
					go.GetComponent<enemy>().starting_angular_velocity = 0;
                    SFX.PlayGameClip(fire_sound);
					go.SetActive(true);
				}
            }
        }
        // Recoil: for 0.4 s after a shot the barrel slides along local y by -0.5 times sin(pi
        // times t / 0.4), reaching -0.5 at 0.2 s and back to zero at 0.4 s.
        if(Time.time - m_last_fire_time < 0.4f)
        {
            float ratio = (Time.time - m_last_fire_time) / 0.4f;
            m_barrel.transform.localPosition = new Vector3(0, -0.5f * Mathf.Sin(ratio * Mathf.PI), 0);
        }
        else
        {
            m_barrel.transform.localPosition = Vector3.zero;
        }

        m_enemy_component.OrientInMovingDirection(1, 10, false);
        m_enemy_component.body.angularVelocity = 0;
    }


    bool NeedCorrection()
    {
        Vector3 gun_position = gun.instance.transform.position;
        Vector2 gun_pos = new Vector2(gun_position.x, gun_position.y);
        Vector2 my_pos = GetComponent<Rigidbody2D>().position;
        // The standoff point lies on the line from the gun through this body, launch_distance from
        // the gun. Example: gun at (0,0), body at (10,0), distance 6 gives (6,0), 4 units away, so
        // correction is needed.
        Vector2 standoff = gun_pos + (my_pos - gun_pos).normalized * m_enemy_component.settings.launch_distance;

        return (standoff - GetComponent<Rigidbody2D>().position).magnitude > 1.5f; // We allow a bit of play before repositioning
    }

    bool MoveToLaunchDistance()
    {
        Vector3 gun_position = gun.instance.transform.position;
        Vector2 gun_pos = new Vector2(gun_position.x, gun_position.y);
        Vector2 my_pos = GetComponent<Rigidbody2D>().position;
        Vector2 standoff = gun_pos + (my_pos - gun_pos).normalized * m_enemy_component.settings.launch_distance;
        Vector2 delta = standoff - GetComponent<Rigidbody2D>().position;

        m_enemy_component.InterpolateTowardsVelocity(delta.normalized * m_enemy_component.settings.GetBaseSpeed(), 0.1f);

        return delta.magnitude < 0.5f;
    }
}
