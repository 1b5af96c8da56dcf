/*
 * Moves an enemy in alternating stops and straight dashes. While waiting, it holds the enemy still
 * until the configured pause has passed. It then picks a random target, spawns an optional effect,
 * and slides there at base speed before waiting again. Enabling the component resets it to waiting
 * from the current time.
 */
using UnityEngine;

public class Zipper : MonoBehaviour {

    private enum EStage
    {
        Moving, Waiting
    };

    // Components
    public GameObject m_zip_effect;

    // State
    private enemy       m_enemy_component;
    private EStage      m_stage;
    private float       m_stage_start_time;
    private Vector2     m_move_start_pos;
    private Vector2     m_move_target_pos;

    void OnEnable()
    {
        m_enemy_component           = GetComponent<enemy>();
        m_stage                     = EStage.Waiting;
        m_stage_start_time          = Time.time;
    }

    void Update()
    {
        if ( m_stage == EStage.Waiting )
        {
            m_enemy_component.SetVelocity( Vector2.zero );

            if ( Time.time - m_stage_start_time > m_enemy_component.settings.GetMovementPause() )
            {
                Vector2     x_range = m_enemy_component.settings.movement_x_range;
                Vector2     y_shift = m_enemy_component.settings.movement_y_change;

                m_stage_start_time  = Time.time;
                m_stage             = EStage.Moving;
                m_move_start_pos    = m_enemy_component.body.position;
                // The target x is absolute within movement_x_range, while the target y is an
                // offset from the current y drawn from movement_y_change.
                m_move_target_pos   = new Vector2( Random.Range(x_range.x, x_range.y), m_move_start_pos.y + Random.Range(y_shift.x, y_shift.y) );

                if ( m_zip_effect != null )
                    Explosion.Create(m_zip_effect, m_enemy_component.body.position, Vector2.zero, 0.0f);
            }
        }
        else
        {
            // Don't move until we've been returned to some sort of level velocity
            if ( !m_enemy_component.IsPushed() )
            {
                float   total_distance      = (m_move_target_pos - m_move_start_pos).magnitude;
                float   total_time          = total_distance / m_enemy_component.settings.GetBaseSpeed();
                // A move of 4 units at a base speed of 2 takes 2 s, so after 1 s the progress is
                // 0.5 and the enemy sits at the midpoint. Time keeps running while the enemy is
                // pushed, so once released it jumps ahead to where the schedule places it.
                float   time_progress       = (Time.time - m_stage_start_time) / total_time;

                // A zero-length move divides to infinity or NaN, and both fail this test, so the
                // enemy snaps to the target and starts waiting again.
                if ( time_progress <= 1 )
                {
                    m_enemy_component.body.MovePosition( Vector2.Lerp(m_move_start_pos, m_move_target_pos, time_progress) );
                }
                else
                {
                    m_enemy_component.body.MovePosition( m_move_target_pos );

                    m_stage_start_time  = Time.time;
                    m_stage             = EStage.Waiting;
                }
            }
        }
    }
}
