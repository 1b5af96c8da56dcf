/*
 * Circles the player while spiralling inward. Each physics step it predicts the next position from
 * the current velocity. It pulls that point back onto a circle 99% as wide as the current distance
 * to the player, then heads toward it at base speed. A frozen orbiter slows down instead.
 */
using UnityEngine;

public class Orbiter : MonoBehaviour
{
    private enemy enemy_component;
 
    void OnEnable()
    {
        enemy_component = GetComponent<enemy>();
        enemy_component.destroy_when_off_screen = false;
    }

    void FixedUpdate()
    {
        if (enemy_component.is_frozen == true)
        {
            GetComponent<Rigidbody2D>().velocity = Vector2.Lerp(GetComponent<Rigidbody2D>().velocity, Vector2.zero, 0.1f);
            return;
        }

       
        Vector3 player_position = gun.instance.transform.position;
        Vector2 centre = new Vector2(player_position.x, player_position.y);
        Vector2 position = GetComponent<Rigidbody2D>().position;
        Vector2 next_position = GetComponent<Rigidbody2D>().position + GetComponent<Rigidbody2D>().velocity * Time.fixedDeltaTime;

        Vector2 offset = position - centre;
        Vector2 next_offset = next_position - centre;

        // For example, at a distance of 10 from the player the target lies 9.9 units away, along
        // the predicted direction.
        next_offset = next_offset.normalized * offset.magnitude * 0.99f;

        next_position = centre + next_offset;

        Vector2 new_vel = next_position - position;
        new_vel = new_vel.normalized * enemy_component.settings.GetBaseSpeed();

        GetComponent<Rigidbody2D>().velocity = new_vel;
    }
}
