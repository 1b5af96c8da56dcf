/*
 * A pooled projectile component that runs blaster shots, missile launchers and the homing missiles
 * they release. OnEnable resets per-shot state and chooses the damage config from the weapon
 * config and the sub-bullet flag, so whoever allocates a bullet must set m_weapon_config,
 * m_sub_bullet and m_life_time before activating it. FixedUpdate samples velocity, frees the
 * object once its body sprite is not visible, then hands off to the blaster or missile update.
 * Those updates end the shot after m_life_time by applying area damage and returning the object to
 * Pools. Homing missiles raise an enemy's homing_locks when they pick it, and OnDisable lowers it
 * again, so later missiles can prefer unlocked enemies.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class bullet : MonoBehaviour
{
    public GameObject spawnEffect;
    public GameObject detonateEffect;
    public GameObject weakDetonateEffect;
    /// <summary>
    /// A negative value means unset; OnEnable then copies the weapon config's shield damage scale.
    /// </summary>
    public float m_shield_damage_scale = -1.0f;
    /// <summary>
    /// Invalid means unset; OnEnable then takes the type from the weapon config.
    /// </summary>
    public WeaponType m_weapon_type = WeaponType.Invalid;

    public WeaponConfig m_weapon_config;
    public bool m_sub_bullet;
    /// <summary>
    /// Seconds after activation before IsTimeToDie turns true.
    /// </summary>
    public float m_life_time;
    /// <summary>
    /// Zero makes BlastDie use the weak detonate effect; any other value is passed on to
    /// Explosion.Create.
    /// </summary>
    public int m_strength;

    float m_spawn_time;
    float m_tail_size;
    float m_initial_scale;
    float m_start_homing_time;
    /// <summary>
    /// Counts physics steps after the life time has run out; BlastDie only explodes and deals
    /// damage while this is still zero.
    /// </summary>
    int m_frames_since_die;
    AOEDamageConfig m_damage;
    Vector2 m_velocity;
    /// <summary>
    /// Velocity captured when homing starts; it is the starting point of the steering blend toward
    /// the target.
    /// </summary>
    Vector2 m_initial_homing_velocity = Vector2.zero;
    /// <summary>
    /// The enemy whose homing_locks counter this missile has incremented; OnDisable gives the lock
    /// back.
    /// </summary>
    GameObject m_homing_target;
    bool m_homing;
    CircleCollider2D m_circle_collider;

    // cached variables
    SpriteRenderer m_body_spriterenderer;
    SpriteRenderer m_tail_spriterenderer;

    /// <summary>
    /// Runs on every activation from the pool, so every per-shot field is reset here rather than
    /// kept from the object's previous use.
    /// </summary>
    void OnEnable()
    {
        m_spawn_time = Time.time;
        m_tail_size = 0.0f;
        m_frames_since_die = 0;
        m_velocity = Vector2.zero;
        m_homing = false;
        m_homing_target = null;
        m_initial_homing_velocity = Vector2.zero;

        // The body sprite can be a child named "bodysprite" or sit on the object itself;
        // FixedUpdate uses its visibility to recycle off-screen shots.
        Transform bodysprite = transform.Find("bodysprite");
        if (bodysprite != null)
        {
            m_body_spriterenderer = bodysprite.GetComponent<SpriteRenderer>();
        }
        else
        {
            m_body_spriterenderer = GetComponent<SpriteRenderer>();
        }

        Transform trailsprite = transform.Find("trailsprite");
        if (trailsprite != null)
        {
            m_tail_spriterenderer = trailsprite.GetComponent<SpriteRenderer>();
        }

        m_circle_collider = GetComponent<CircleCollider2D>();
        m_initial_scale = transform.localScale.x;

        // A main blaster shot uses damage and a blaster sub-cluster uses subcluster_damage; a
        // launcher uses launcher_damage and its spawned missiles use missile_damage.
        if (m_weapon_config is BlasterConfig)
        {
            if (!m_sub_bullet)
            {
                m_damage = ((BlasterConfig)m_weapon_config).damage;
            }
            else
            {
                m_damage = ((BlasterConfig)(m_weapon_config)).subcluster_damage;
            }
        }
        else if (m_weapon_config is MissileLauncherConfig)
        {
            if (!m_sub_bullet)
            {
                m_damage = ((MissileLauncherConfig)m_weapon_config).launcher_damage;
            }
            else
            {
                m_damage = ((MissileLauncherConfig)m_weapon_config).missile_damage;
            }
        }

        if (m_shield_damage_scale < 0.0f)
        {
            m_shield_damage_scale = m_weapon_config.shield_damage_scale;
        }
        if (m_weapon_type == WeaponType.Invalid)
        {
            m_weapon_type = m_weapon_config.type;
        }

        // A shot with zero hit damage becomes a trigger and passes through things, reacting only
        // in OnTriggerEnter2D; otherwise a solid collision delivers the hit.
        m_circle_collider.isTrigger = m_damage.hit_damage == 0.0f;
    }

    bool IsTimeToDie()
    {
        // Strictly greater, so a life time of zero ends the shot as soon as any time has passed
        // since activation, which is what sub-clusters rely on.
        return Time.time - m_spawn_time > m_life_time;
    }

    void FixedUpdate()
    {
        // Stored every step so OnCollisionEnter2D can pass the velocity sampled at the start of
        // the step to Damage as the hit direction.
        m_velocity = GetComponent<Rigidbody2D>().velocity;

        if (!m_body_spriterenderer.isVisible)
        {
            Pools.Free(gameObject);
            return;
        }

        if (m_weapon_config is BlasterConfig)
        {
            UpdateBlast();
        }
        else if (m_weapon_config is MissileLauncherConfig)
        {
            if (!m_sub_bullet)
            {
                UpdateMissileSpawner();
            }
            else
            {
                UpdateHomingMissile();
            }
        }

        if (m_tail_spriterenderer != null)
        {
            // The tail size, from 0 to 1, drives the shader's vertical tail scale from 0 to 2.
            m_tail_spriterenderer.material.SetVector("_TailScale", new Vector4(1.0f, m_tail_size * 2.0f, 0.0f, 0.0f));
        }

        if (IsTimeToDie())
        {
            m_frames_since_die++;
        }
    }

    void OnDisable()
    {
        if (m_homing_target != null)
        {
            // Releases the lock taken when the target was picked, so the enemy's count does not
            // keep growing as pooled missiles are recycled.
            m_homing_target.GetComponentInParent<enemy>().homing_locks--;
        }
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        // Trigger shots have zero hit damage and are excluded here.
        if (m_damage.hit_damage > 0)
        {
            DamageReceiver receiver = coll.collider.GetComponentInParent<DamageReceiver>();
            if (receiver != null)
            {
                receiver.Damage(gameObject, coll.gameObject, transform.position, m_velocity, m_damage.hit_damage, m_weapon_type, m_shield_damage_scale);
                ApplyAOEDamage(m_damage);
                Pools.Free(gameObject);
            }
        }
    }

    void ApplyAOEDamage(AOEDamageConfig aoe_config)
    {
        // Skips the physics query when both ends of the falloff deal no damage.
        if (aoe_config.inner_damage == 0.0f && aoe_config.outer_damage == 0.0f)
        {
            return;
        }

        Vector2 pos = GetComponent<Rigidbody2D>().position;

        float outer_rad = aoe_config.outer_radius;
        Collider2D[] cols = Physics2D.OverlapCircleAll(pos, outer_rad, LayerMask.GetMask("Enemy", "EnemyShield", "PowerUp"));

        // One receiver can own several colliders in range; Distinct stops it from taking area
        // damage once per collider.
        DamageReceiver[] receivers = cols.Select(a => Utils.FindParentWithComponent<DamageReceiver>(
            a.gameObject)).Distinct().ToArray();


        // give damage to each receiver
        foreach (DamageReceiver receiver in receivers)
        {
            Vector2 r = Utils.V2(receiver.transform.position) - pos;
            float dist = r.magnitude;

            float damage;

            // Damage falls off linearly between the radii; with inner radius 2, outer radius 6,
            // inner damage 10 and outer damage 0, a receiver at distance 4 gets t = 0.5 and so 5
            // damage. Mathf.Lerp clamps t, so a receiver whose transform lies past the outer
            // radius gets the outer damage.
            if (dist < aoe_config.inner_radius)
            {
                damage = aoe_config.inner_damage;
            }
            else
            {
                damage = Mathf.Lerp(aoe_config.inner_damage, aoe_config.outer_damage,
                    (dist - aoe_config.inner_radius) / (aoe_config.outer_radius - aoe_config.inner_radius));
            }

            if (damage > 0.0f)
            {
                // The direction passed to Damage is the unit vector from the blast centre to the
                // receiver, scaled by 15.
                receiver.Damage(gameObject, receiver.gameObject, pos, 15.0f * r / dist, damage, m_weapon_type, m_shield_damage_scale);
            }
        }
    }

    /// <summary>
    /// The tail grows by 5 per second up to 1, a full tail in 0.2 s, and after the life time ends
    /// it shrinks by 25 per second down to 0.
    /// </summary>
    void UpdateBulletTailSize()
    {
        if (IsTimeToDie())
        {
            m_tail_size = Mathf.Max(m_tail_size - Time.fixedDeltaTime * 25.0f, 0.0f);
        }
        else
        {
            m_tail_size = Mathf.Min(m_tail_size + Time.fixedDeltaTime * 5.0f, 1.0f);
        }
    }

    // ----------------------------------------------------------------------------------------------
    // subclusters
    // ----------------------------------------------------------------------------------------------
    public static IEnumerator SubClusterSpawner(BlasterConfig config, Vector2 position)
    {
        // Static, and started through game.StartGlobalCoroutine, so it keeps running after the
        // bullet that started it is freed.
        if (config.subcluster_start > 0.0f)
        {
            yield return new WaitForSeconds(config.subcluster_start);
        }

        for (int i = 0; i < config.subcluster_count; i++)
        {
            GameObject new_obj = Pools.Alloc(gun.instance.blaster_prefab);
            bullet new_bullet = new_obj.GetComponent<bullet>();

            // Each sub-bullet is placed in a random direction on a ring at 1.25 times the parent
            // blast's outer radius.
            new_obj.transform.position = position + UnityEngine.Random.insideUnitCircle.normalized *
                config.damage.outer_radius * 1.25f;
            new_bullet.m_sub_bullet = true;
            new_bullet.m_weapon_config = config;
            // Life time zero makes each sub-bullet detonate on its first physics step; because
            // m_sub_bullet is true, its BlastDie spawns no further clusters.
            new_bullet.m_life_time = 0.0f;
            new_obj.SetActive(true);

            if (config.subcluster_interval > 0.0f)
            {
                yield return new WaitForSeconds(config.subcluster_interval);
            }
        }
    }

    // ----------------------------------------------------------------------------------------------
    // blaster
    // ----------------------------------------------------------------------------------------------
    void UpdateBlast()
    {
        if (IsTimeToDie())
        {
            BlastDie();
        }

        UpdateBulletTailSize();
    }

    void BlastDie()
    {
        BlasterConfig config = (BlasterConfig)m_weapon_config;
        // BlastDie is reached both from UpdateBlast and from OnTriggerEnter2D; the zero-frame
        // check limits the explosion and area damage to the first death step.
        if (m_frames_since_die == 0)
        {
            // The trailwarp child is returned to the pool on its own before the bullet is freed.
            Transform trailwarp_transform = transform.FindChild("trailwarp");
            if (trailwarp_transform != null)
            {
                Pools.Free(trailwarp_transform.gameObject);
            }

            if (m_strength == 0)
            {
                if (weakDetonateEffect != null)
                {
                    Explosion.Create(weakDetonateEffect, transform.position, Vector3.zero, m_damage.outer_radius);
                }
            }
            else
            {
                if (detonateEffect != null)
                {
                    Explosion.Create(detonateEffect, transform.position, Vector3.zero, m_damage.outer_radius, m_strength);
                }
            }

            ApplyAOEDamage(m_damage);
        }

        // Only a main shot starts sub-clusters, using its position at the moment it dies.
        if (!m_sub_bullet && config.subcluster_count > 0)
        {
            game.StartGlobalCoroutine(SubClusterSpawner(config, transform.position));
        }

        Pools.Free(gameObject);
    }

    void UpdateMiniBullet()
    {
        EnableCollider();

        if (IsTimeToDie())
        {
            Pools.Free(gameObject);
        }

        UpdateBulletTailSize();
    }

    // ----------------------------------------------------------------------------------------------
    // missile launcher
    // ----------------------------------------------------------------------------------------------
    void UpdateMissileSpawner()
    {
        // The launcher is stopped where it is and releases its missiles once its life time is
        // over.
        if (IsTimeToDie())
        {
            MissileLauncherConfig config = (MissileLauncherConfig)m_weapon_config;

            // spawn homing missiles
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;

            int num_missiles = config.num_missiles;

            // Missiles are spread evenly around a full circle; for 4 missiles the step is π/2, so
            // they leave at 0, 90, 180 and 270 degrees. With zero missiles the loop does not run.
            float angle_diff = Mathf.PI * 2.0f / num_missiles;
            float angle = 0.0f;

            for (int i = 0; i < num_missiles; i++)
            {
                GameObject new_obj;
                // Each missile is a pooled copy of this launcher's own object, made into a missile
                // by the fields set below.
                new_obj = Pools.Alloc(gameObject);
                bullet new_bullet = new_obj.GetComponent<bullet>();

                // Set before SetActive, so OnEnable picks the missile's damage.
                new_bullet.m_sub_bullet = true;
                new_bullet.m_weapon_config = m_weapon_config;
                new_bullet.m_life_time = config.missile_lifetime;
                new_obj.SetActive(true);

                // The position is set after activation, putting the missile at the launcher's
                // centre.
                new_obj.GetComponent<Rigidbody2D>().position = GetComponent<Rigidbody2D>().position;

                float x = Mathf.Cos(angle);
                float y = Mathf.Sin(angle);

                Vector2 vel = new Vector2(x, y) * config.missile_start_speed;
                new_obj.GetComponent<Rigidbody2D>().velocity = vel;
                // Turns the sprite's up axis toward the direction of travel.
                new_obj.transform.rotation = Quaternion.FromToRotation(Vector3.up, new Vector3(vel.x, vel.y));

                angle += angle_diff;
            }

            // The launcher itself deals its area damage and is freed after releasing the missiles.
            ApplyAOEDamage(m_damage);
            Pools.Free(gameObject);
        }

        UpdateBulletTailSize();
    }

    void UpdateHomingMissile()
    {
        MissileLauncherConfig config = (MissileLauncherConfig)m_weapon_config;
        if (!m_homing)
        {
            // A missile flies straight for 0.25 s before it starts homing.
            if (Time.time - m_spawn_time > 0.25f)
            {
                m_initial_homing_velocity = GetComponent<Rigidbody2D>().velocity;
                m_homing = true;
                m_start_homing_time = Time.time;
            }
        }
        else
        {
            if (m_homing_target != null)
            {
                float homing_time = 0.5f;
                // Steering ramps from the captured velocity to full homing speed over 0.5 s; for
                // example, 0.25 s after homing starts the velocity is halfway between the two.
                float t = Mathf.Min((Time.time - m_start_homing_time) / homing_time, 1.0f);
                Vector2 homing_dir = m_homing_target.transform.position - transform.position;
                Vector2 target_velocity = homing_dir.normalized * config.missile_homing_speed;
                GetComponent<Rigidbody2D>().velocity = Vector2.Lerp(m_initial_homing_velocity, target_velocity, t);
                transform.rotation = Quaternion.FromToRotation(Vector3.up, new Vector3(GetComponent<Rigidbody2D>().velocity.x, GetComponent<Rigidbody2D>().velocity.y));
            }
            else
            {
                // search for new enemy
                Vector2 centre = GetComponent<Rigidbody2D>().position;

                // Only the Enemy layer is searched, within a radius of 25 units.
                float search_radius = 25.0f;
                int enemy_layer_mask = (1 << LayerMask.NameToLayer("Enemy"));
                Collider2D[] colliders = Physics2D.OverlapCircleAll(centre, search_radius, enemy_layer_mask);

                DamageReceiver[] enemies = colliders.Select(a => Utils.FindParentWithComponent<DamageReceiver>(
                    a.gameObject)).Distinct().Where(a => a != null && a.enemy_component != null).ToArray();

                if (enemies.Length > 0)
                {
                    DamageReceiver picked_enemy = null;
                    float closest_dist = float.MaxValue;

                    // prioritize enemies with 0 locked missiles near target
                    for (int enemy_i = 0; enemy_i < enemies.Length; enemy_i++)
                    {
                        if (IsValidMissileTarget(enemies[enemy_i]) && enemies[enemy_i].enemy_component.homing_locks == 0)
                        {
                            float dist = (enemies[enemy_i].enemy_component.body.position - centre).sqrMagnitude;
                            if (dist < closest_dist)
                            {
                                picked_enemy = enemies[enemy_i];
                                closest_dist = dist;
                            }
                        }
                    }

                    // switch priority of target lock over to nearest target
                    if (picked_enemy == null)
                    {
                        closest_dist = float.MaxValue;
                        for (int enemy_i = 0; enemy_i < enemies.Length; enemy_i++)
                        {
                            if (IsValidMissileTarget(enemies[enemy_i]))
                            {
                                float dist = (enemies[enemy_i].enemy_component.body.position - centre).sqrMagnitude;
                                if (dist < closest_dist)
                                {
                                    picked_enemy = enemies[enemy_i];
                                    closest_dist = dist;
                                }
                            }
                        }
                    }

                    // no valid targets available, just go to closest enemy
                    // as long as there are enemies
                    if (picked_enemy == null)
                    {
                        closest_dist = float.MaxValue;
                        for (int enemy_i = 0; enemy_i < enemies.Length; enemy_i++)
                        {
                            float dist = (enemies[enemy_i].enemy_component.body.position - centre).sqrMagnitude;
                            if (dist < closest_dist)
                            {
                                picked_enemy = enemies[enemy_i];
                                closest_dist = dist;
                            }
                        }
                    }

                    // Because enemies is not empty, the last pass always picks one, so
                    // picked_enemy is set at this point.
                    m_homing_target = picked_enemy.gameObject;
                    if (m_homing_target != null)
                    {
                        picked_enemy.enemy_component.homing_locks++;
                    }

                    // The steering blend restarts from the current velocity toward the new target.
                    m_start_homing_time = Time.time;
                    m_homing = true;
                    m_initial_homing_velocity = GetComponent<Rigidbody2D>().velocity;
                }
                else
                {
                    // no target, just reset interpolation back to beginning
                    m_start_homing_time = Time.time;
                    // With homing false, the next step passes the 0.25 s check at once and turns
                    // homing back on, so while no enemy is in range the search runs every second
                    // step.
                    m_homing = false;
                }
            }
        }

        UpdateBulletTailSize();
        // Slower missiles get a shorter tail; a speed of 5 limits the tail size to 0.5.
        float max_tail_length = Mathf.Clamp(GetComponent<Rigidbody2D>().velocity.magnitude / 10.0f, 0.0f, 1.0f);
        if (m_tail_size > max_tail_length)
        {
            m_tail_size = max_tail_length;
        }

        if (IsTimeToDie())
        {
            // A missile whose life time ends without a direct hit still deals its area damage.
            ApplyAOEDamage(m_damage);
            Pools.Free(gameObject);
        }
    }

    // ----------------------------------------------------------------------------------------------
    // misc
    // ----------------------------------------------------------------------------------------------
    void EnableCollider()
    {
        m_circle_collider.isTrigger = false;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Blaster shots, including trigger ones, detonate on touching an enemy shield.
        if (m_weapon_config is BlasterConfig && other.gameObject.layer == LayerMask.NameToLayer("EnemyShield"))
        {
            BlastDie();
        }
    }

    bool IsValidMissileTarget(DamageReceiver e)
    {
        if (e.enemy_component == null)
        {
            return false;
        }

        // A shielded enemy is a valid target only for Lightning; an unshielded one is valid when
        // it has no particular vulnerable weapon or its vulnerable weapon is this bullet's type.
        if (e.enemy_component.shield_level > 0.0f)
        {
            return m_weapon_type == WeaponType.Lightning;
        }
        else
        {
            return e.enemy_component.settings.vulnerable_weapon == WeaponType.Invalid ||
                e.enemy_component.settings.vulnerable_weapon == m_weapon_type;
        }
    }

    /// <summary>
    /// Orders colliders by squared distance from centre, nearest first; every collider compared
    /// must have a Rigidbody2D on its own object.
    /// </summary>
    public class DistToPointComparer : System.Collections.Generic.IComparer<Collider2D>
    {
        public Vector2 centre;
        public int Compare(Collider2D x, Collider2D y)
        {
            float dist_x = (x.GetComponent<Rigidbody2D>().position - centre).sqrMagnitude;
            float dist_y = (y.GetComponent<Rigidbody2D>().position - centre).sqrMagnitude;

            if (dist_x < dist_y)
            {
                return -1;
            }
            else if (dist_x > dist_y)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
