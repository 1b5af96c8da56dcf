/*
 * Holds the values for one spawn: two configs, placement, scale, starting motion and time.
 */
using UnityEngine;

public class EnemySpawnSettings{
	public EnemyConfig settings;
	public EnemyConfig drops_powerup;
    public Vector2 position;
    public float scale;
	public Vector2 velocity;
	public float angularVelocity;
	public float spawn_time;
}
