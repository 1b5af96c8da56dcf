/*
 * Drives a segmented enemy. The body chain is built on the first unfrozen frame: extra segments
 * are taken from a pool as copies of the head, placed joint to joint, linked by distance joints,
 * and returned to the pool on disable. The snake wiggles along x and turns back once beyond |x| =
 * 25. Passing near the centre arms it, and when its heading points at the player within about 18
 * degrees it fires a spread of child enemies, then waits to be armed again.
 */
using UnityEngine;

public class Snake : MonoBehaviour
{
    private bool m_ready_to_fire = false;

    // The head segment. The rest of the segments are built procedurally.
    public SnakeSegment m_head_segment;
   
    // Components.
    private enemy m_enemy_component;
    

    void OnEnable()
    {
        m_enemy_component = GetComponent<enemy>();

        // Initialise segment data.
        m_head_segment.transform.localPosition = Vector3.zero;
        // The head's local up is pointed along the starting velocity.
        m_head_segment.transform.rotation = Quaternion.FromToRotation(Vector3.up, new Vector3(m_enemy_component.starting_velocity.x, m_enemy_component.starting_velocity.y));

        m_ready_to_fire = false;

        m_head_segment.Init();
    }

    void OnDisable()
    {
        if (m_segments != null)
        {
            // The loop starts at 1 because slot 0 holds the head, which belongs to this object and
            // is not freed to the pool.
            for (int i = 1; i < m_segments.Length; ++i)
            {
                if (m_segments[i] != null)
                {
                    Pools.Free(m_segments[i].gameObject);
                }
            }
            // Clearing the array makes the chain rebuild on the next unfrozen frame.
            m_segments = null;
        }
    }

    SnakeSegment[] m_segments = null;
    void Update()
    {
        if (m_enemy_component.is_frozen == false && m_segments == null)
        {
            // Because building waits until the snake is unfrozen, a snake frozen from the start
            // has no tail until it thaws.
            m_segments = new SnakeSegment[m_enemy_component.settings.num_segments];
            m_segments[0] = m_head_segment;
            for (int i = 1; i < m_segments.Length; ++i)
            {
                GameObject go = Pools.Alloc(m_head_segment.gameObject, Pools.AllocFlags.ACTIVATE);
                go.transform.parent = transform;
                go.transform.rotation = m_head_segment.transform.rotation;
                go.transform.position = m_head_segment.transform.position;
                // Tail segments are set to three quarters of unit scale.
                go.transform.localScale = Vector3.one * 0.75f;

                SnakeSegment new_segment = go.GetComponent<SnakeSegment>();
                new_segment.Init();

                SnakeSegment prev_segment = m_segments[i - 1];
                Vector3 prev_seg_joint_pos = prev_segment.m_back_pivot.position;
                Vector3 new_seg_joint_pos = new_segment.m_front_pivot.position;
                Vector3 diff = prev_seg_joint_pos - new_seg_joint_pos;
                // Shifts the new segment so that its front pivot sits exactly on the previous
                // segment's back pivot.
                new_segment.transform.position += diff;

                // The joint anchors come from each pivot's local position, linking the new segment
                // to the previous segment's body.
                new_segment.m_distance_joint.connectedBody = prev_segment.m_body;
                new_segment.m_distance_joint.anchor = new_segment.m_front_pivot.transform.localPosition;
                new_segment.m_distance_joint.connectedAnchor = prev_segment.m_back_pivot.transform.localPosition;

                new_segment.m_child_segment = null;
                new_segment.m_parent_segment = m_segments[i - 1];

                prev_segment.m_child_segment = new_segment;

                m_segments[i] = new_segment;
            }
        }

        if (m_enemy_component.is_frozen == true)
        {
            m_enemy_component.InterpolateTowardsFrozenVelocity();
        }
        else
        {
            // Speed is fixed at the starting velocity's magnitude, so the steering below changes
            // only direction.
            float speed = m_enemy_component.starting_velocity.magnitude;
            Vector2 snake_position = m_enemy_component.body.position;

            // Avoid walls
            if (Mathf.Abs(snake_position.x) > 25.0f)
            {
                Vector3 vel = m_enemy_component.velocity;
                
                float pos_sign = Mathf.Sign(snake_position.x);
                float vel_sign = Mathf.Sign(vel.x);

                // Get perpendicular vector to current velocity
                Vector3 end_vel;
                // When moving mostly horizontally toward the near edge it turns toward straight
                // down; otherwise it turns toward the centre along x.
                if (Mathf.Abs(vel.x) > Mathf.Abs(vel.y) && pos_sign == vel_sign)
                {
                    end_vel = new Vector3(0, -1, 0);
                }
                else
                {
                    end_vel = new Vector3(-pos_sign, 0, 0);
                }

                // The turn is limited to turn_speed degrees per second.
                Quaternion turn = Quaternion.RotateTowards(Quaternion.identity, Quaternion.FromToRotation(vel, end_vel), m_enemy_component.settings.turn_speed * Time.deltaTime);
                Vector3 new_vel = turn * vel;

                m_enemy_component.InterpolateTowardsVelocity(new_vel.normalized * speed, 0.1f);
            }
            else
            {
                // Wiggle back and forth
                m_enemy_component.InterpolateTowardsVelocity(new Vector2(Mathf.Sign(m_enemy_component.velocity.x), Mathf.Sin(Time.time * m_enemy_component.settings.wiggle_speed) * m_enemy_component.settings.wiggle_size) * speed, 0.1f);
            }

            // The snake arms within 1 unit of x = 0, and firing disarms it, so it fires at most
            // once per pass through the middle.
            if (Mathf.Abs(snake_position.x) < 1.0f)
            {
                m_ready_to_fire = true;
            }

            if (m_enemy_component.velocity.sqrMagnitude > 0.001f)
            {
                // Animate
                Vector2 swordtip_dir = (m_enemy_component.velocity).normalized;
                m_head_segment.transform.rotation = Quaternion.FromToRotation(Vector3.up, swordtip_dir);

                Vector2 target_dir = (Utils.V2(gun.instance.transform.position) - m_enemy_component.position).normalized;
                // This is the dot product of two unit vectors, so a value above 0.95 means the
                // heading is within about 18 degrees of the player.
                float mag = Vector2.Dot(swordtip_dir, target_dir);

                if (m_ready_to_fire && mag > 0.95f)
                {
                    m_ready_to_fire = false;
                    float spread = 0;
                    for (int i = 0; i < m_enemy_component.settings.launch_count; ++i)
                    {
                        float spreadsign = 1.0f;

                        // Odd shots widen the spread and go the other way: with launch_spread 10
                        // and four shots the angles are 0, -10, 10 and -20.
                        if (i % 2 == 1)
                        {
                            spread += m_enemy_component.settings.launch_spread;
                            spreadsign = -1;
                        }

                        Vector3 direction = Quaternion.AngleAxis(spread * spreadsign, Vector3.forward) * target_dir;
                        GameObject go = game.SpawnEnemyImmediate(m_enemy_component.settings.child, m_enemy_component.position, 0.0f);
                        go.GetComponent<enemy>().starting_velocity = direction * m_enemy_component.settings.child.GetBaseSpeed();
                        go.GetComponent<enemy>().starting_angular_velocity = 0.0f;
                        go.SetActive(true);
                    }
                }
            }
        }
    }
}
