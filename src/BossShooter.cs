using UnityEngine;


// A boss battle with two gun sides. The boss flies along a looping path and has to be worn down over several rounds.

[ExecuteInEditMode]
public class BossShooter : MonoBehaviour
{
	#region Configuration
	
	// hit points
	public float m_hit_point_health = 100.0f;
	public float m_hit_point_deactivate_time = 5.0f;
	public int m_num_rounds = 3;
	public float m_hit_point_score = 10.0f;
	public float m_hit_point_multiplier = 1.0f;
	
	// stage end conditions
	public float m_appear_height = 20.0f;
	public float m_appear_time = 5.0f;
	
	// moving loop path
	public float m_phase1_loop_length = 5.0f;
	
	// vulnerable-to-wave-release
	public int m_phase1_spawn_count = 5;
	public float m_phase1_spawn_interval = 0.25f;
	
	// vulnerable-to-weakbullet-fire
	public float m_phase1_action_interval = 5.0f;
	public int m_phase1_fire_count = 8;
	public float m_phase1_fire_interval = 0.1f;
	public float m_phase1_pre_fire_pause = 1.5f;
	public float m_phase1_post_fire_pause = 1.5f;
	public bool m_phase1_move_while_firing = true;
	
	// move-while-firing
	public float m_phase2_loop_length = 5.0f;
	
	// invincible-to-strongbullet-fire
	public float m_phase2_action_interval = 5.0f;
	public int m_phase2_fire_count = 2;
	public float m_phase2_fire_interval = 0.2f;
	public float m_phase2_pre_fire_pause = 1.0f;
	public float m_phase2_post_fire_pause = 1.0f;
	
	// weak firing
	public bool m_weak_bullet_shootable = true;
	public float m_weak_bullet_cone = 0.1f;
	
	// shield piece shooting
	public int m_shield_hits = 6;
	
	// gun recoil responses
	public AnimationCurve m_weak_bullet_recoil_curve = AnimationCurve.EaseInOut(0,0,1,0);
	public AnimationCurve m_strong_bullet_recoil_curve = AnimationCurve.EaseInOut(0,0,1,0);
	public float[] m_weak_recoil_timer = new float[2];
	public float[] m_strong_recoil_timer = new float[2];
	
	// path control points
	public bool m_figure_of_8 = true;
	public float m_path_y = 10.0f;
	public float m_path_mid0_x = 5.0f;
	public float m_path_mid0_y = 5.0f;
	public float m_path_edge_x = 15.0f;
	public float m_path_mid1_x = 5.0f;
	public float m_path_mid1_y = -5.0f;
	public float m_smoothness = 5.0f;
	
	#endregion																		   
	
	
	#region Editor
	
	public bool m_editing;
	
	public GameObject m_side_template;
	public GameObject m_enemy_spawn_pivot;
	public BossShooterSide[] m_sides;
	
	public float m_path_position;
	
	private Rigidbody2D m_body;

	void Start()
	{
		m_enemy_component = GetComponent<enemy>();
		m_body = GetComponent<Rigidbody2D>();
		m_hit_points = GetComponentsInChildren<BossShooterHitPoint>();
		
		// The boss starts above the screen while appearing, so off-screen removal is turned off.
		m_enemy_component.destroy_when_off_screen = false;
		
		BossShooterSide side_template_script = m_side_template.GetComponent<BossShooterSide>();
		side_template_script.m_is_template = true;
		side_template_script.m_is_editing = true;
		// The template is kept only as a source for cloned sides, so it is hidden during play.
		if (Application.isPlaying)
			m_side_template.SetActive(false);
		
		Rebuild();
		
		// Resetting to Invalid first makes ChangeStage see a real change, so the Appear setup runs
		// even if m_stage was serialized as Appear.
		m_stage = EStage.Invalid;
		ChangeStage(EStage.Appear);
		
		if (!Application.isPlaying)
			MoveToPosition();
		else
		{
			UpdateAI();
			
			// differentiated smoke
			for (int i = 0; i < m_hit_points.Length; i++)
			{
				// Each hit point gets its own smoke parented to it, so it follows that point as
				// the boss moves.
				GameObject death_smoke = Explosion.Create(m_vfx_eye_death_smoke, m_hit_points[i].transform.position, Vector2.zero, 0.0f);
				if (death_smoke != null)
				{
					death_smoke.transform.parent = m_hit_points[i].transform;
					death_smoke.transform.localPosition = Vector3.zero;
					death_smoke.transform.localRotation = Quaternion.identity;
					death_smoke.transform.localScale = Vector3.one;
					m_hit_points[i].m_death_smoke = death_smoke;
				}
			}
		}
	}	
	
	// Taken again from the pool, the boss starts over from its first round as in Start, with fresh
	// sides; its hit points reset themselves in their own OnEnable.
	void OnEnable()
	{
		if (m_enemy_component == null)
			return;
		m_current_round = 0;
		m_time_moving = 0.0f;
		Rebuild();
		m_stage = EStage.Invalid;
		ChangeStage(EStage.Appear);
	}
	
	// total health for the boss for each rounds 0..m_num_rounds-1
	
	private float CalcHealthPerRoundPhase1()
	{
		return m_hit_point_health * m_hit_points.Length;
	}
	
	private float CalcHealthPerRoundPhase2()
	{
		if (m_enemy_component.settings != null)
			return m_enemy_component.settings.max_shield;

		return 0.0f;
	}
	
	private float CalcHealthPerRound()
	{
		return CalcHealthPerRoundPhase1() + CalcHealthPerRoundPhase2();
	}
	
	private float CalcMaxHealth()
	{
		return CalcHealthPerRound() * m_num_rounds;
	}
	
	// total health for the boss for the remaining rounds
	
	private float CalcCurrentHealth()
	{
		// Once the final stage is reached the bar reads zero even though hit points may still hold
		// health.
		if (m_stage >= EStage.Phase3_WaitToDie)
			return 0.0f;
		
		// Rounds after the current one count at full health; with 3 rounds and round index 0, two
		// full rounds are added on top of the live values.
		int num_future_rounds = m_num_rounds - m_current_round - 1;
		float total_future_round_health = CalcHealthPerRound() * num_future_rounds;
		
		float total_phase1_health = 0.0f;
		for (int i = 0; i < m_hit_points.Length; i++)
			total_phase1_health += m_hit_points[i].m_health;
		
		float total_phase2_health;
		// Stage order in EStage is relied on here: every stage from Shield_Up onward uses the live
		// shield, earlier ones assume a full shield still to come.
		if (m_stage >= EStage.Phase2_Shield_Up)
			total_phase2_health = m_enemy_component.shield_level;
		else
			total_phase2_health = CalcHealthPerRoundPhase2();
		
		return total_future_round_health + total_phase1_health + total_phase2_health;
	}
	
	public void Update()
	{
		if (Application.isPlaying && UI2BossHealthBox.instance != null)
		{
			UI2BossHealthBox.instance.m_active_boss = gameObject;
			UI2BossHealthBox.instance.m_boss_max_health = CalcMaxHealth();
			UI2BossHealthBox.instance.m_boss_current_health = CalcCurrentHealth();
		}
		
		for (int i = 0; i < 2; i++)
		{
			// Timers are capped at 10 seconds so they stay bounded while the curves sit past their
			// end.
			m_weak_recoil_timer[i] = Mathf.Min(m_weak_recoil_timer[i] + Time.deltaTime, 10.0f);
			m_strong_recoil_timer[i] = Mathf.Min(m_strong_recoil_timer[i] + Time.deltaTime, 10.0f);
			
			float recoil_weak_force = m_weak_bullet_recoil_curve.Evaluate(m_weak_recoil_timer[i]);
			float recoil_strong_force = m_strong_bullet_recoil_curve.Evaluate(m_strong_recoil_timer[i]);
			float recoil_force = recoil_weak_force + recoil_strong_force;
			
			m_sides[i].m_recoil = recoil_force;
		}
		
		// In the editor the boss snaps to m_path_position unless editing mode is on.
		if (!m_editing && !Application.isPlaying)
			MoveToPosition();
	}
	
	public void FixedUpdate()
	{
		if (Application.isPlaying)
			UpdateAI();
	}
		
	public void MoveToPosition()
	{
		// position this
		Vector3 this_pos = EvaluatePath(m_path_position);
		transform.position = this_pos;		
	}
				
	public void Rebuild()
	{
		// Any old container is removed first so repeated rebuilds never stack duplicate sides.
		Transform side_container_transform = transform.Find("SideContainer");
		if (side_container_transform != null)
			Utils.DestroyObject(side_container_transform.gameObject);

		m_side_template.GetComponent<BossShooterSide>().RefreshPivots();
		
		GameObject side_container_go = new GameObject("SideContainer");
		side_container_go.transform.parent = transform;
		side_container_go.transform.localPosition = Vector3.zero;
		side_container_go.transform.localRotation = Quaternion.identity;
		side_container_go.transform.localScale = Vector3.one;
		
		m_sides = new BossShooterSide[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject side = Pools.Alloc(m_side_template, side_container_go.transform, Pools.AllocFlags.ACTIVATE);
			side.name = (i == 0) ? "Left" : "Right";
			side.transform.localPosition = Vector3.zero;
			side.transform.localRotation = Quaternion.identity;
			// The right side is the template mirrored in x, so one template serves both guns.
			side.transform.localScale = (i == 0) ? new Vector3(1, 1, 1) : new Vector3(-1, 1, 1);
			side.SetActive(true);
			
			m_sides[i] = side.GetComponent<BossShooterSide>();
			m_sides[i].m_is_template = false;
			m_sides[i].m_is_editing = false;
			m_sides[i].RefreshPivots();
		}
	}
	
	#endregion
		
	
	#region Path Motion
	
	private Vector3 NegX(Vector3 v)
	{
		v.x = -v.x;
		return v;
	}
	
	private Vector3 EvaluatePath(float t)
	{
		Vector3 point0 = new Vector3(                0, m_path_y);
		Vector3 point1 = new Vector3(m_path_mid0_x, m_path_mid0_y + m_path_y);
		Vector3 point2 = new Vector3(m_path_edge_x, m_path_y);
		Vector3 point3 = new Vector3(m_path_mid1_x, m_path_mid1_y + m_path_y);
		
		Vector3[] control_points;
		
		// Figure of 8 passes through point0 twice and mirrors the right half across x = 0; the
		// plain loop skips point0 and mirrors points 1..3 in reverse order.
		if (m_figure_of_8)
		{
			control_points = new Vector3[8];
			control_points[0] = point0;
			control_points[1] = point1;
			control_points[2] = point2;
			control_points[3] = point3;
			control_points[4] = point0;
			control_points[5] = NegX(point1);
			control_points[6] = NegX(point2);
			control_points[7] = NegX(point3);
		}
		else
		{
			control_points = new Vector3[6];
			control_points[0] = point1;
			control_points[1] = point2;
			control_points[2] = point3;
			control_points[3] = NegX(point3);
			control_points[4] = NegX(point2);
			control_points[5] = NegX(point1);
		}
	
		// Each control point is one unit of the spline, so t in 0..1 covers the whole loop: with 8
		// points, t = 0.5 gives real_t = 4, segment 4 at its start.
		float total_spline_length = control_points.Length;
		
		float real_t = t * total_spline_length;
		float whole_t = Mathf.Floor(real_t);
		float frac_t = real_t - whole_t;
		
		int i0 = (int)whole_t;
		
		float handle0_length = m_smoothness;
		float handle1_length = m_smoothness;
		
		// Adding the length before the modulo keeps the index non-negative when i0 is 0; t = 1.0
		// gives i0 equal to the length, which wraps back to segment 0.
		Vector3 v0 = control_points[(i0 - 1 + control_points.Length) % control_points.Length];
		Vector3 v1 = control_points[i0 % control_points.Length];
		Vector3 v2 = control_points[(i0 + 1) % control_points.Length];
		Vector3 v3 = control_points[(i0 + 2) % control_points.Length];
		
		// Tangents are sums of unit directions scaled by m_smoothness, so curve shape depends on
		// direction only, not on how far apart the control points sit.
		Vector3 s1 = (v1-v0).normalized * handle0_length +
			         (v2-v1).normalized * handle1_length;
		
		Vector3 s2 = (v2-v1).normalized * handle0_length +
					 (v3-v2).normalized * handle1_length;
		
		return Hermite.Eval(v1, s1, v2, s2, frac_t);
	}
	
	private void DrawHermiteLoop()
	{
		GizmoUtils.PushColour(Color.white);
		
		// Starting from t = 1 matches the wrapped start point, so the first segment drawn closes
		// the loop instead of drawing a stray line.
		Vector3 lastPos = EvaluatePath(1.0f);
		
		for (int i = 0; i < 100; i++)
		{
			float p = i / (100.0f - 1.0f);
			Vector3 newPos = EvaluatePath(p);
			GizmoUtils.DrawLine2D(lastPos, newPos);
			lastPos = newPos;
		}
		
		GizmoUtils.PopColour();
	}
	
	public void OnDrawGizmos()
	{
		DrawHermiteLoop();
	}
	
	#endregion

	
	#region AI
	
	public enum EStage
	{
		Invalid,
		Appear,					// flies on screen, barely control-able
		
		// mostly sitting still
		Initial_Wave_Release,	// open eyes, wave after wave of enemies at fixed intervals, decreasing health with each wave
		
		// flying left-right-left
		Phase1_Moving,				// moving state, countdown to waveback or weakbullet fire
		Phase1_Pause_To_Fire,		// pause for effect, go to weakbullet firing
		Phase1_Fire,				// fire a few times, go to flying state
		Phase1_Pause_PostFire,		// pause for effect, return to waveback or weakbullet fire
		
		// sitting still
		Phase2_Shield_Up,			// put up the shield, unfold the weapons and make visible, wait until in position
		Phase2_Fold_Guns,
		
		// flying up-down-up
		Phase2_Moving,				// moving state, countdown to strongbullet fire
		Phase2_Pause_To_Fire,		// pause for effect, go to strongbullet firing
		Phase2_Fire,				// fire a few times, go to flying state
		Phase2_Pause_PostFire,		// pause for effect, return to strongbullet firing
		
		// sitting still
		Phase2_ShieldDown,			// shield shows vulnerable and you can destroy with some strong bullets
								
		Phase3_WaitToDie,			// fold in the weapons, wait for them to arrive at their folded state
									// wait for all remaining hit points to have low health in case an enemy mopped them up while the shield was still up
		
		Killed,						// wait a short time to let explosions play, then kill the boss
	}
	
	public EStage m_stage;
	public float m_time_in_stage;				// used for most actions that have a time element
	public float m_time_moving;					// used for loop driving, plays at normal velocity at 1.0f
	
	private enemy m_enemy_component;
	
	private int m_spawns_remaining;
	private float m_next_spawn_time;
	private float m_spawn_interval;						// time to pause between spawns
	
	private float m_next_action_time;					// for wave-back and weakbullet decision making
	
	private BossShooterHitPoint[] m_hit_points;			// array of all the weak hit points that make up the core
	public int m_current_round;							// index of the current round, 0..m_num_rounds-1
	
	public bool m_phase2_move_while_firing;				// only move if umm... if it's possible to move while firing, silly design choice
	
	public bool m_strong_bullet_shootable;				// is the strong bullet a shootable bullet?
	public float m_strong_bullet_cone;					// inaccuracy
	
	private void InitSpawnCounters(int num_spawns, float spawn_interval)
	{
		m_spawns_remaining = num_spawns;
		m_spawn_interval = spawn_interval;
		// The first spawn comes on the next step after the current stage time, not one interval
		// later.
		m_next_spawn_time = m_time_in_stage;
	}
	
	private bool UpdateSpawnCounters()
	{
		// handle spawning
		if (m_spawns_remaining > 0 && 
			m_time_in_stage > m_next_spawn_time)
		{
			Explosion.Create(m_vfx_spawn_enemy, m_enemy_spawn_pivot.transform.position, m_enemy_spawn_pivot.transform.up, 0.0f);

			// the face
			GameObject new_enemy = game.SpawnEnemyImmediate(m_spawn_enemy, m_enemy_spawn_pivot.transform.position, 0.0f);
			new_enemy.SetActive(true);
			
			// prepare for next spawn
			m_next_spawn_time = m_time_in_stage + m_spawn_interval;
			m_spawns_remaining--;
		}
		
		// True once nothing is left, including when the count was zero to begin with.
		return m_spawns_remaining <= 0;
	}
			
	public EnemyConfig m_spawn_enemy;
	
	public EnemyConfig m_weak_bullet;
	public EnemyConfig m_strong_bullet;
	
	public GameObject m_vfx_fire_weak_bullet;
	public GameObject m_vfx_fire_strong_bullet;
	public GameObject m_vfx_spawn_enemy;
	
	public GameObject m_vfx_eye_hit;
	public GameObject m_vfx_eye_reactivate;
	public GameObject m_vfx_eye_die;
	public GameObject m_vfx_eye_undie;
	public GameObject m_vfx_final_shield_down;
	public GameObject m_vfx_eye_death_smoke;

	private void InitActionTime(float action_interval)
	{
		m_next_action_time = m_time_in_stage + action_interval;
	}

	private bool IsTimeForAction()
	{
		// Strictly greater, so an action due exactly now waits one more step.
		return m_time_in_stage > m_next_action_time;
	}
	
	public void ChangeStage(EStage new_stage)
	{
		if (m_stage == new_stage)
			return;
		
		// Without settings no stage change happens at all, leaving the boss in its current stage.
		if (m_enemy_component.settings == null)
			return;
		
		EStage old_stage = m_stage;
		m_stage = new_stage;
		// Stage timers, spawn counters and action times are all measured from this reset.
		m_time_in_stage = 0.0f;
				
		switch (m_stage)
		{			
			case EStage.Appear:
				m_body.MovePosition(EvaluatePath(0.0f) + CalcAppearOffset());
				break;
			
			case EStage.Initial_Wave_Release:
				InitSpawnCounters(m_phase1_spawn_count, m_phase1_spawn_interval);
				break;
			
			case EStage.Phase1_Moving:
				// Hit points are restored only when coming back from a lowered shield, not on the
				// first entry from the wave release.
				if (old_stage == EStage.Phase2_ShieldDown)
				{
					for (int i = 0; i < m_hit_points.Length; i++)
					{
						Explosion.Create(m_vfx_eye_undie, m_hit_points[i].transform.position, m_hit_points[i].transform.up, 0.0f);
						m_hit_points[i].m_health = m_hit_point_health;
					}
				}
				
				InitActionTime(m_phase1_action_interval);
				break;
				
			case EStage.Phase1_Fire:
				InitSpawnCounters(m_phase1_fire_count, m_phase1_fire_interval);
				break;
				
			case EStage.Phase2_Moving:
				InitActionTime(m_phase2_action_interval);
				break;
			
			case EStage.Phase2_Fire:
				InitSpawnCounters(m_phase2_fire_count, m_phase2_fire_interval);
				break;
				
			case EStage.Phase2_Shield_Up:
				m_enemy_component.PlayShieldUpEffect();
				m_enemy_component.shield_level = m_enemy_component.settings.max_shield;
				break;
				
			case EStage.Phase2_ShieldDown:
				m_enemy_component.PlayShieldDownEffect();
				break;
								
			case EStage.Phase3_WaitToDie:
				Explosion.Create(m_vfx_final_shield_down, transform.position, Vector2.zero, 0.0f);
				
				// get rid of the upper eye as if it's dead
				BossShooterHitPoint upper_hit_point = m_hit_points[0];
				// The highest hit point by world y is picked; at least one hit point is required,
				// as index 0 is read unconditionally.
				for (int i = 1; i < m_hit_points.Length; i++)
					if (m_hit_points[i].transform.position.y > upper_hit_point.transform.position.y)
						upper_hit_point = m_hit_points[i];
				
				// Health 1 keeps this point counted as alive below, so the Killed stage waits
				// until it is brought to zero.
				upper_hit_point.m_is_dead = true;
				upper_hit_point.m_health = 1;
				
				Explosion.Create(m_vfx_eye_undie, upper_hit_point.transform.position, upper_hit_point.transform.up, 0.0f);
				
				break;
		}
	}	
	
	private void MoveToLoopPosition()
	{
		// Only the phase 1 loop length drives the path in every stage; Repeat keeps loop_time in
		// 0..length so the path value stays in 0..1.
		float loop_time = Mathf.Repeat(m_time_moving, m_phase1_loop_length);
		m_body.MovePosition(EvaluatePath(loop_time / m_phase1_loop_length));
	}
	
	public void DamageShield(GameObject attacker, Vector2 blast_source_position, Vector2 blast_vector)
	{		
		// Each hit removes a fixed rounded-up share, so m_shield_hits hits always empty the
		// shield: max 100 with 6 hits takes 17 per hit, zero after the 6th.
		m_enemy_component.shield_level -= Mathf.Ceil(m_enemy_component.settings.max_shield / m_shield_hits);

		if (m_enemy_component.shield_level <= 0.0f)
		{
			ShieldDown();
		}
	}
	
	private void ShieldDown()
	{
		m_enemy_component.shield_level = 0.0f;
		// The last round ends the fight instead of looping back into phase 1.
		if (m_current_round == m_num_rounds - 1)
			ChangeStage(EStage.Phase3_WaitToDie);
		else
			ChangeStage(EStage.Phase2_ShieldDown);
	}
	
	private Vector3 CalcAppearOffset(float t = 0.0f)
	{
		return Vector3.up * (1.0f - t) * m_appear_height;
	}

	private bool IsStagePaused(float initial_pause_time)
	{
		return m_time_in_stage < initial_pause_time;
	}

	private bool ChangeStageAfter(EStage target_stage, float time)
	{
		if (m_time_in_stage >= time)
		{
			ChangeStage(target_stage);
			return true;
		}
		return false;
	}
		
	public void UpdateAI()
	{
		if (m_enemy_component.settings == null)
			return;
		
		// end round 2 (shield)
		if (m_stage < EStage.Phase2_Shield_Up)
		{
			// there's no shield in stage 0 and stage 1
			m_enemy_component.shield_level = 0;

			// skip to shields stage if all hit points are dead
			int num_hit_points_alive = 0;
			for (int i = 0; i < m_hit_points.Length; i++)
				if (m_hit_points[i].m_health > 0)
					num_hit_points_alive++;
		
			// Losing every hit point in any early stage, including Appear, jumps straight to the
			// shield stage.
			if (num_hit_points_alive == 0)
				ChangeStage(EStage.Phase2_Shield_Up);
		}			
		
		// prevent rotation movement in first phases (but allow in final phase)
		if (m_body != null)
		{
			// be still, all you guys!
			if (m_stage < EStage.Phase3_WaitToDie)
			{
				m_body.rotation = 0.0f;
				m_body.angularVelocity = 0.0f;
			}
			
			// feel free to shake around a bit, for a little while until you're killed.
			else
			{
				// rotate the skull's main facular structure to make it wobble around on the death throes
				m_body.rotation = Mathf.Lerp(m_body.rotation, 10.0f + 5.0f * Mathf.Sin(Time.time * 3), 0.1f);
				m_body.angularVelocity = 0.0f;
			}
		}
		
		// how stages work:
		
		// initial stage where we are frozen during the spinny-out-of-the-moon effect
		
		// flight around in a circle to get to the screen
		// open eye
		
		// while eyes are closed
		//     release waves of ships - less health with each wave
		
		// while eyes are open
		//     fly around in a loop
		//     periodically either release waves of ships or fire bullets
		
		// while shell is in place
		//     do an impressive little effect to fold the wings and eyes in
		//     fly around in a different loop/criss-cross pattern
		//     periodically release strong bullets, which must be hit specifically to dislodge
		
		// if shell is destroyed
		//     some explosions then finish
		
		switch (m_stage)
		{			
			// ### FRONT: THE SKULL SHOWS ITSELF ###
			
			case EStage.Appear:
				// spin in from outside the map, crack open eye
				if (m_time_in_stage < m_appear_time)
				{
					m_body.MovePosition(EvaluatePath(0.0f) + CalcAppearOffset(m_time_in_stage / m_appear_time));
				}
				else
				{
					ChangeStage(EStage.Initial_Wave_Release);
				}
				break;
			
			// **** FLIGHT PATH PHASE 1 ***
			
			case EStage.Initial_Wave_Release:
				// 1. move around in a loop pattern the whole time
				// 2. release waves of ships - less health with each wave
				MoveToLoopPosition();
				if (UpdateSpawnCounters())
				{
					ChangeStage(EStage.Phase1_Moving);
				}
				break;

			case EStage.Phase1_Moving:
				// 1. move around in a loop pattern the whole time
				// 2. look for decision: fire random shots in a sustained way, or release another few waves of ships
				MoveToLoopPosition();
				// Time moving advances only in moving stages, so pauses freeze the boss at its
				// current loop position instead of skipping ahead.
				m_time_moving += Time.fixedDeltaTime;
				// Waves queued by a previous decision keep spawning while moving.
				UpdateSpawnCounters();
				if (IsTimeForAction())
				{
					// A coin flip either queues another wave and restarts the action timer, or
					// starts firing.
					if (Random.Range(0.0f, 1.0f) > 0.5f)
					{
						InitSpawnCounters(m_phase1_spawn_count, m_phase1_spawn_interval);
						InitActionTime(m_phase1_action_interval);
					}
					else
					{
						ChangeStage(m_phase1_move_while_firing ? EStage.Phase1_Fire : EStage.Phase1_Pause_To_Fire);
					}
				}
				break;
	
			case EStage.Phase1_Pause_To_Fire:
				// 1. If we weren't in action, we pause for a little while before beginning the fire sequence.
				MoveToLoopPosition();
				ChangeStageAfter(EStage.Phase1_Fire, m_phase1_pre_fire_pause);
				break;
			
			case EStage.Phase1_Fire:
				// 1. if moving while firing, move around in a loop pattern the whole time
				// 2. fire weak bullets at multiple players
									
				if (m_phase1_move_while_firing)
					m_time_moving += Time.fixedDeltaTime;	// normal speed

				MoveToLoopPosition();
				
				if (m_spawns_remaining > 0 && 
					m_time_in_stage > m_next_spawn_time)
				{
					// the eyes
					Transform bullet_pivot = m_sides[m_spawns_remaining % 2].m_bullet_spawn_pivot.transform;
					m_weak_recoil_timer[m_spawns_remaining % 2] = 0.0f;
					
					// spawn
					GameObject new_enemy = game.SpawnEnemyImmediate(m_weak_bullet, bullet_pivot.position, 0.0f);
					new_enemy.layer = LayerMask.NameToLayer(m_weak_bullet_shootable ? "Enemy" : "EnemyBullet");
									
					Vector3 starting_velocity_dir = (-bullet_pivot.up + bullet_pivot.right * Random.Range(-m_weak_bullet_cone, m_weak_bullet_cone)).normalized;
					
					Vector3 starting_velocity = starting_velocity_dir * m_weak_bullet.GetBaseSpeed();
					new_enemy.GetComponent<enemy>().starting_velocity = starting_velocity;
					new_enemy.GetComponent<enemy>().starting_angular_velocity = 0.0f;
					
					new_enemy.SetActive(true);
					
					m_next_spawn_time = m_time_in_stage + m_spawn_interval;
					m_spawns_remaining--;
					Explosion.Create(m_vfx_fire_weak_bullet, new_enemy.transform.position, Quaternion.LookRotation(Vector3.forward, starting_velocity.normalized), starting_velocity.normalized, 0.0f);
				}
				
				if (m_spawns_remaining <= 0)
				{
					ChangeStage(m_phase1_move_while_firing ? EStage.Phase1_Moving : EStage.Phase1_Pause_PostFire);
				}
				break;
				
			
			case EStage.Phase1_Pause_PostFire:
				// 1. some pausing so it's not feeling too much like a super machinegun all the time
				MoveToLoopPosition();
				ChangeStageAfter(EStage.Phase1_Moving, m_phase1_post_fire_pause);
				break;
								
			// **** FIGHT FOR THE SHIELD PHASE 2 ****
			
			case EStage.Phase2_Shield_Up:
				// 1. sit still in place
				// 2. roll up the shield over this time, keeping the weapons hidden
				MoveToLoopPosition();
				ChangeStageAfter(EStage.Phase2_Fold_Guns, 0.25f);
				break;
			
			case EStage.Phase2_Fold_Guns:
				// 1. sit still in place
				// 2. roll up the shield over this time, keeping the weapons hidden
				MoveToLoopPosition();
				// Fold animation runs from 0 to 1 over one second of stage time.
				float anim_time = Mathf.Clamp01(m_time_in_stage * 1);
				for (int i = 0; i < m_sides.Length; i++)
					m_sides[i].m_gun_fold_interpolator = anim_time;
				
				// go to next stage when anim is finished
				if (anim_time >= 1.0f)
					ChangeStage(m_phase2_move_while_firing ? EStage.Phase2_Fire : EStage.Phase2_Pause_To_Fire);
				break;
			
				
			case EStage.Phase2_Moving:
				// 1. move around in a loop pattern the whole time
				// 2. periodically exit to phase2_fire		
				MoveToLoopPosition();
				m_time_moving += Time.fixedDeltaTime;
				if (IsTimeForAction())
					ChangeStage(EStage.Phase2_Pause_To_Fire);
				break;
			
			case EStage.Phase2_Pause_To_Fire:
				// 1. if we weren't in action, we pause for a little while before beginning the fire sequence.
				MoveToLoopPosition();
				ChangeStageAfter(EStage.Phase2_Fire, m_phase2_pre_fire_pause);
			
				break;
				
			case EStage.Phase2_Fire:
				// 1. if moving while firing, move around in a loop pattern the whole time
				// 2. fire strong bullets at multiple players
				if (m_phase2_move_while_firing)
					m_time_moving += Time.fixedDeltaTime;

				MoveToLoopPosition();
				
				if (m_spawns_remaining > 0 && 
					m_time_in_stage > m_next_spawn_time)
				{
					// Each volley fires two bullets, one per side via parity, so
					// m_phase2_fire_count counts bullets, not volleys; an odd count drops below
					// zero and still ends the stage.
					for (int ii = 0; ii < 2; ii++)
					{
						// the eyes
						
						Transform bullet_pivot = m_sides[m_spawns_remaining % 2].m_bullet_spawn_pivot.transform; 
						m_strong_recoil_timer[m_spawns_remaining % 2] = 0.0f;
						
						// spawn
						GameObject new_enemy = game.SpawnEnemyImmediate(m_strong_bullet, bullet_pivot.position, 0.0f);
						new_enemy.name = "BossBullet";
						new_enemy.layer = LayerMask.NameToLayer(m_strong_bullet_shootable ? "Enemy" : "EnemyBullet");
						
						Vector3 starting_velocity_dir = (-bullet_pivot.up + bullet_pivot.right * Random.Range(-m_strong_bullet_cone, m_strong_bullet_cone)).normalized;
						
						Vector3 starting_velocity = starting_velocity_dir * m_strong_bullet.GetBaseSpeed();
						new_enemy.GetComponent<enemy>().starting_velocity = starting_velocity;
						new_enemy.GetComponent<enemy>().starting_angular_velocity = 0.0f;
						
						new_enemy.SetActive(true);
						
						Explosion.Create(m_vfx_fire_strong_bullet, new_enemy.transform.position, Quaternion.LookRotation(Vector3.forward, starting_velocity.normalized), starting_velocity.normalized, 0.0f);
						m_spawns_remaining--;
					}
					
					m_next_spawn_time = m_time_in_stage + m_spawn_interval;
				}
				
				if (m_spawns_remaining <= 0)
				{
					ChangeStage(m_phase2_move_while_firing ? EStage.Phase2_Moving : EStage.Phase2_Pause_PostFire);
				}
				break;
				
			case EStage.Phase2_Pause_PostFire:
				// 1. some pausing so it's not feeling too much like a super machinegun all the time
				MoveToLoopPosition();
				ChangeStageAfter(EStage.Phase2_Moving, m_phase2_post_fire_pause);
			
				break;
			
			// ** KNOCK THE SHIELDS DOWN **
							
			case EStage.Phase2_ShieldDown:
				MoveToLoopPosition();
				float gun_anim_time = Mathf.Clamp01(m_time_in_stage * 1);
				for (int i = 0; i < m_sides.Length; i++)
					m_sides[i].m_gun_fold_interpolator = 1.0f - gun_anim_time;
				
				if (gun_anim_time >= 1.0f)
				{
					// The round advances only after the unfold finishes, so health shown stays
					// consistent during the animation.
					m_current_round++;
					ChangeStage(EStage.Phase1_Moving);
				}
				
				break;
			
			// ** FINAL ROUND **
			
			case EStage.Phase3_WaitToDie:
				// like the ending of phase 2, but all the enemies disappear and forever
				float final_gun_anim_time = Mathf.Clamp01(m_time_in_stage * 1);
				for (int i = 0; i < m_sides.Length; i++)
				{
					m_sides[i].m_gun_fold_interpolator = 1.0f - final_gun_anim_time;
					m_sides[i].m_is_dead = true;
				}
				
				MoveToLoopPosition();

				// all hit points are dead mop-uppable
				int num_hit_points_alive = 0;
				for (int i = 0; i < m_hit_points.Length; i++)
					if (m_hit_points[i].m_health > 0)
						num_hit_points_alive++;
			
				if (num_hit_points_alive == 0)
					ChangeStage(EStage.Killed);				
				
				break;
			
			case EStage.Killed:
				// One second of delay lets the final explosions play before Die is called.
				if (IsStagePaused(1.0f))
					break;

				// perform game over actions
				m_enemy_component.Die(true);
				break;
		}
				
		// Stage time advances after the switch, so a stage entered this step starts its timers at
		// zero on the next step.
		m_time_in_stage += Time.fixedDeltaTime;
	}

	#endregion
	
}
