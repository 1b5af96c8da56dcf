/*
 * Steers an enemy away from nearby bullets and other enemies. Each physics step it gathers bullets
 * within 12 units whose weapon detection radius covers the distance, and other enemies within 2
 * units. It weights each one by how close it is and moves away from their weighted average
 * position at evade speed. With nothing nearby it eases toward the player at base speed. Near the
 * edges, any movement toward the edge is damped or reversed, and a frozen evader only slows down.
 */
using UnityEngine;
using System.Linq;

public class Evader : MonoBehaviour
{
    private enemy enemy_component;

    private Rigidbody2D body;

    void OnEnable()
    {
        enemy_component = GetComponent<enemy>();
        enemy_component.destroy_when_off_screen = false;
        body = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        // Without a player gun, the evader neither steers nor brakes.
        if (gun.instance == null)
        {
            return;
        }

        // Stop evading when frozen
        if (enemy_component.is_frozen == true)
        {
            body.velocity = Vector2.Lerp(body.velocity, Vector2.zero, 0.1f);
            return;
        }

        // this evader's position.
        Vector2 position2d = body.position;
        float bullet_evader_distance_range = 12.0f;
        float enemy_evader_distance_range = 2.0f;

        Collider2D[] bullet_hits = Physics2D.OverlapCircleAll(position2d, bullet_evader_distance_range, 1 << LayerMask.NameToLayer("Bullet"));
        Collider2D[] enemy_hits = Physics2D.OverlapCircleAll(position2d, enemy_evader_distance_range, 1 << LayerMask.NameToLayer("Enemy"));

        Vector2 avg_position = new Vector2(0, 0);
        float total_weight = 0.0f;
        for (int i = 0; i < bullet_hits.Length; ++i)
        {
            bullet bullet_component = bullet_hits[i].GetComponent<bullet>();
            Vector2 bullet_position = bullet_hits[i].GetComponent<Rigidbody2D>().position;

            // The plain distance, not the squared one, as it is compared against plain radii.
            float distance = (bullet_position - position2d).magnitude;
            // A bullet's own evader detection radius can narrow the 12-unit search; a radius above
            // 12 adds nothing, because the overlap query has already cut off there.
            if (distance > bullet_component.m_weapon_config.evader_detection_radius)
            {
                continue;
            }

            // Weight falls linearly from 1 at the evader to 0 at the search range; a bullet 3
            // units away gets 1 - 3/12 = 0.75.
            float weight = 1.0f - Mathf.Clamp(distance / bullet_evader_distance_range, 0.0f, 1.0f);
            avg_position += weight * bullet_position;
            total_weight += weight;
        }

        for (int i = 0; i < enemy_hits.Length; ++i)
        {
            // Colliders on this evader's own object are skipped, since they would otherwise count
            // as a nearby enemy.
            if (enemy_hits[i].gameObject == this.gameObject)
            {
                continue;
            }

            Rigidbody2D enemy_body = enemy_hits[i].GetComponent<Rigidbody2D>();
            if (enemy_body == null)
            {
                continue;
            }

            Vector2 enemy_position = enemy_body.position;

            float distance = (enemy_position - position2d).magnitude;
            float weight = 1.0f - Mathf.Clamp(distance / enemy_evader_distance_range, 0.0f, 1.0f);
            avg_position += weight * enemy_position;
            total_weight += weight;
        }

        // This branch also runs when every found object sits exactly at the edge of its range,
        // because each of those has weight 0.
        if (total_weight == 0.0f)
        {
            Vector3 player_position = gun.instance.transform.position;
            Vector2 away = position2d - new Vector2(player_position.x, player_position.y);
            if (away.sqrMagnitude > 0.01f)
            {
                // -away points toward the player, so with no threats the evader closes in on the
                // player.
                enemy_component.InterpolateTowardsVelocity(-away.normalized * enemy_component.settings.GetBaseSpeed(), 0.1f);
            }

            return;
        }

        // Dividing by the total weight gives the weighted centre of the threats, and my_velocity
        // then points from that centre to the evader.
        avg_position /= total_weight;

        Vector2 my_velocity = position2d - avg_position;

        // Avoid walls - rotate my velocity "away" from the wall if I'm close to it already
        float wall_threshold = 10.0f;
        // x_dist is the distance to the line |x| = 24, and it becomes negative beyond that line.
        float x_dist = 24.0f - Mathf.Abs(position2d.x);
        if (x_dist < wall_threshold)
        {
            // Only the velocity component heading toward the nearer edge is scaled. At 5 units
            // from the line the factor is 0.5. Past the line the factor turns negative and is
            // clamped at -0.5; for example, x = 26 gives x_dist = -2 and a factor of -0.2, which
            // turns the motion back.
            float factor = Mathf.Clamp(x_dist / wall_threshold, -0.5f, 1.0f);
            if (position2d.x * my_velocity.x > 0.0f)
            {
                my_velocity.x *= factor;
            }
        }

        float y_dist = 18.0f - Mathf.Abs(position2d.y);
        if (y_dist < wall_threshold)
        {
            float factor = Mathf.Clamp(y_dist / wall_threshold, -0.5f, 1.0f);
            if (position2d.y * my_velocity.y > 0.0f)
            {
                my_velocity.y *= factor;
            }
        }


        float magnitude = my_velocity.magnitude;
        if (magnitude > 0.01f)
        {
            // The direction is normalised and then scaled to evade_speed, so how close the threats
            // are changes only the direction, not the speed.
            enemy_component.InterpolateTowardsVelocity(my_velocity * enemy_component.settings.evade_speed / magnitude, 0.5f);
        }
    }
}
