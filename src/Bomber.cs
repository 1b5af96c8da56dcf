/*
 * Moves an enemy through repeated dives from one side of the screen to the other. Each dive
 * interpolates from the current position to a point on the opposite side of x = 0 at a randomly
 * chosen height. A curve offset, scaled by the height range, is added to that path, and each fixed
 * step turns the wanted position into a velocity. Between dives the bomber brakes for one second.
 * Once per dive, at a random fraction between 0.3 and 0.7 of the way, it spawns its child enemy
 * falling straight down.
 */
using UnityEngine;

public class Bomber : MonoBehaviour
{
    // Dive data.
    private Vector3 m_dive_start_pos;
    private Vector3 m_dive_end_pos;
    private float m_dive_interpolate;
    
    // Components.
    private enemy enemy_component;
    private Transform body_sprite;

    private float m_dive_max_y;
    private float m_dive_min_y;

    private float m_dive_x;

    private float m_speed;

    private float m_paused;

    private float m_position_to_bomb;
    private bool m_has_bombed;
    
    void OnEnable()
    {
        enemy_component = GetComponent<enemy>();
        body_sprite = transform.Find("bodysprite");

        // The dive x, both heights and the speed are rolled once per enable and reused by every
        // dive until the next enable.
        m_dive_x = UnityEngine.Random.Range(enemy_component.settings.path_x_range.x, enemy_component.settings.path_x_range.y);
        m_dive_min_y = UnityEngine.Random.Range(enemy_component.settings.path_min_y_range.x, enemy_component.settings.path_min_y_range.y);
        m_dive_max_y = UnityEngine.Random.Range(enemy_component.settings.path_max_y_range.x, enemy_component.settings.path_max_y_range.y);

        m_speed = UnityEngine.Random.Range(enemy_component.settings.path_speed.x, enemy_component.settings.path_speed.y);

        enemy_component.destroy_when_off_screen = false;
        m_paused = 0.0f;

        BeginDive();
    }

    void FixedUpdate()
    {
        if (m_paused > 0.0f)
        {
            m_paused -= Time.fixedDeltaTime;
            enemy_component.InterpolateTowardsVelocity(Vector2.zero, 1.0f);
            return;
        }

        // m_speed is in dive fractions per second, so a value of 0.5 makes each dive last two
        // seconds.
        m_dive_interpolate = Mathf.Clamp01(m_dive_interpolate + Time.fixedDeltaTime * m_speed);
        if (m_dive_interpolate == 1.0f)
        {
            BeginDive();
            // BeginDive resets the interpolation to 0, so the rest of this step steers toward the
            // start of the new dive; the pause then holds the next dive back for one second.
            m_paused = 1.0f;
        }

        if (m_dive_interpolate > m_position_to_bomb && m_has_bombed == false && enemy_component.settings.child != null)
        {
            m_has_bombed = true;
            GameObject go = game.SpawnEnemyImmediate(enemy_component.settings.child, enemy_component.body.position, 0.0f);
            go.GetComponent<enemy>().starting_velocity = -Vector2.up * enemy_component.settings.child.GetBaseSpeed();
            go.GetComponent<enemy>().starting_angular_velocity = 0.0f;
            go.SetActive(true);
        }
        

        // Update the position.
        Vector3 position = Vector3.Lerp(m_dive_start_pos, m_dive_end_pos, m_dive_interpolate);
        // The curve value at the current fraction is added as a vertical offset, scaled by the
        // distance between the rolled minimum and maximum heights.
        position.y += enemy_component.settings.path.Evaluate(m_dive_interpolate) * Mathf.Abs(m_dive_min_y - m_dive_max_y);

        Debug.DrawLine(transform.position, m_dive_end_pos);

        Rigidbody2D body = enemy_component.body;
        // The displacement to the wanted position is divided by the step time, so the body reaches
        // that position in one physics step.
        enemy_component.SetVelocity((position - transform.position) / Time.fixedDeltaTime);
        body.angularVelocity = 0.0f;
        body.rotation = Mathf.Rad2Deg * Mathf.Atan2(body.velocity.y, body.velocity.x);

        Vector3 localscale = body_sprite.localScale;
        // The sprite's y scale is positive while moving right and negative otherwise, which
        // mirrors the sprite as the body rotation follows the velocity.
        localscale.y = (body.velocity.x > 0.0f) ? Mathf.Abs(localscale.y) : -Mathf.Abs(localscale.y);
        body_sprite.localScale = localscale;
    }

    private void BeginDive()
    {
        m_dive_start_pos = transform.position;
        // A dive that starts at x < 0 ends at +m_dive_x, and any other dive ends at -m_dive_x.
        if (m_dive_start_pos.x < 0.0f)
        {
            m_dive_end_pos = new Vector3(m_dive_x, m_dive_max_y, 0);
        }
        else
        {
            m_dive_end_pos = new Vector3(-m_dive_x, m_dive_max_y, 0);
        }
        m_dive_interpolate = 0;

        m_position_to_bomb = UnityEngine.Random.Range(0.3f, 0.7f);
        m_has_bombed = false;
    }
}
