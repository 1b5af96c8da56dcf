/*
 * Drives the player's shield visuals and area effects from the gun's shield value. Each frame,
 * Update maps the shield amount to a strength that the ShieldSprite eases towards, turns the
 * collider off at zero, and tints a lighting material from the sprite's pulse. RepelEnemies and
 * KillAllEnemiesInRange query the collider's circle, enlarged by a config range, on the Enemy and
 * EnemyBullet layers, and act on each hit that has a rigidbody.
 */
using UnityEngine;
using System.Collections.Generic;

public class Shield : MonoBehaviour
{
	public Color m_normal_lighting_colour;
	public Color m_pulse_lighting_colour;
    public MeshRenderer m_lighting;
    public ParticleSystem boosted_particles;
    public ParticleSystem repel_particles;
    public GameObject repel_effect;
	private ShieldSprite sprite;
	private CircleCollider2D coll;
    public bool m_test_repel = false;


	public void Pulse() {
		if(sprite != null) {
			sprite.Pulse ();
		}
	}
	public float GetPulse() {
		return sprite != null ? sprite.GetPulse() : 0.0f;
	}
    // Use this for initialization
    void Start (){
		// Start needs a ShieldSprite child and a CircleCollider2D on this object; strength starts
		// at 0 so the shield fades in.
		sprite = this.gameObject.GetComponentInChildren<ShieldSprite>();
		coll = this.GetComponent<CircleCollider2D> ();

		sprite.strength = 0;
	}
	
	// Update is called once per frame
	void Update () {
		float str = 1;
		if(gun.instance != null) {
			if(gun.instance.shield == 0) {
				str = 0;				
				coll.enabled = false;
			} else {
				// A nonzero shield maps to 0.5..1: 25 of a 100 maximum gives 0.625.
				str = (gun.instance.shield / gun.instance.max_shield) * 0.5f + 0.5f;
				coll.enabled = true;
			}
			if(gun.instance.is_shield_boosted) {
				sprite.Pulse();
				boosted_particles.Play();
			} else {
				boosted_particles.Stop();
			}
		}
		// Eases by up to 10 per second, so a drop from 1 to 0 takes 0.1 s.
		sprite.strength = Mathf.MoveTowards(sprite.strength, str, Time.deltaTime * 10);

		Color col = Color.Lerp(m_normal_lighting_colour, m_pulse_lighting_colour, sprite.GetPulse());
		col.a *= sprite.strength;
		// The pulse blends the two colours, and alpha scales with strength, so an empty shield
		// gives zero alpha.
		m_lighting.material.SetColor("_Color", col);

        // Inspector toggle that fires a single repel and then resets itself.
        if(m_test_repel) {
            m_test_repel = false;
            RepelEnemies();
        }

	}
    public void RepelEnemies() {
        repel_particles.Play();
        Vector2 pos = coll.transform.TransformPoint(coll.offset);
        Collider2D[] overlaps = Physics2D.OverlapCircleAll(pos, coll.radius + game.GameConfig.shield.repel_range, LayerMask.GetMask(new string[]{ "Enemy", "EnemyBullet" }));

        ShieldConfig cfg = game.GameConfig.shield;
        List<enemy> repelled_enemies = new List<enemy>();
        for(int i = 0; i < overlaps.Length; i++) {
            Rigidbody2D r = overlaps[i].attachedRigidbody;
            if(r != null) {
                // Outward speed change is repel_acceleration plus impulse over mass, so heavier
                // bodies get less: 1 + 4 / 2 gives 3.
                float accel = cfg.repel_acceleration + cfg.repel_impulse / r.mass;
                Vector2 towards = (r.position - pos).normalized;
                Vector2 existing = r.velocity;
                // Splits velocity into a radial part along the outward direction and the rest; the
                // rest is damped, the radial part is reversed and scaled, and the outward push is
                // added.
                Vector2 components = towards * (Vector2.Dot(towards, existing));
                Vector2 rest = existing - components;
                r.velocity = rest * cfg.repel_dampening - components * cfg.repel_reflection + towards * accel;

                enemy e = Utils.FindParentWithComponent<enemy>(overlaps[i].gameObject);
                e.Pushed(game.GameConfig.shield.repel_incapacitate_time);
                repelled_enemies.Add(e);
            }
        }
        AchievementsManager.OnRepelObjects(repelled_enemies);
        if(repel_effect != null) {
            Explosion.Create (repel_effect, (Vector2)transform.position, Vector2.zero, 1, 0);
        }
    }
    public void KillAllEnemiesInRange() {
        Vector2 pos = coll.transform.TransformPoint(coll.offset);
        // Same overlap query as RepelEnemies but with restore_after_hit_range, and each enemy
        // found is killed instead of pushed.
        Collider2D[] overlaps = Physics2D.OverlapCircleAll(pos, coll.radius + game.GameConfig.shield.restore_after_hit_range, LayerMask.GetMask(new string[]{ "Enemy", "EnemyBullet" }));

        ShieldConfig cfg = game.GameConfig.shield;
        for(int i = 0; i < overlaps.Length; i++) {
            Rigidbody2D r = overlaps[i].attachedRigidbody;
            if(r != null) {                
                enemy e = Utils.FindParentWithComponent<enemy>(overlaps[i].gameObject);
                e.Die (true);
            }
        }

    }


}
