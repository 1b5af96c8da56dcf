/*
 * Kills every enemy with a collider on the Enemy, EnemyShield or PowerUp layers inside a circle.
 * The circle grows from the minimum to the maximum radius over m_length seconds, then stays at the
 * maximum.
 */
using UnityEngine;
using System.Linq;

public class WaveOfDeath : MonoBehaviour
{
    public float m_min_radius;
    public float m_max_radius;
    public float m_length = 1.0f;

    public float m_current_time;

    void OnEnable()
    {
        m_current_time = 0.0f;
    }

    void Update()
    {
        // The fraction is clamped, so after m_length seconds the radius stays at m_max_radius.
        float length_scale = Mathf.Clamp01(m_current_time / m_length);

        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, Mathf.Lerp(m_min_radius, m_max_radius, length_scale), LayerMask.GetMask("Enemy", "EnemyShield", "PowerUp"));

        // Colliders are mapped to their enemy and deduplicated, so an enemy touched through
        // several colliders gets one Die call per frame.
        enemy[] enemies = colliders.Select(a => Utils.FindParentWithComponent<enemy>(a.gameObject)).Distinct().ToArray();
        foreach (enemy e in enemies)
        {
            e.Die(true);
        }


        m_current_time += Time.deltaTime;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, Mathf.Lerp(m_min_radius, m_max_radius, m_current_time / m_length));

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, m_min_radius);
        Gizmos.DrawWireSphere(transform.position, m_max_radius);
    }
}
