/*
 * Runs a boss through a staged fight. It first builds its wing and small target parts from
 * templates, then drives a per-frame coroutine state machine. In that loop the boss descends into
 * view, follows a looping Hermite path, aims at the gun and spawns enemies, bullets and orbs. Each
 * entry in m_phases is played in two parts. In part one the wing targets must all be killed
 * m_wing_reactivates times while enemies and bullet fans spawn. In part two orbs fly in, collected
 * orbs are fired back as shots, and the small targets must be killed. ChangeStage resets what each
 * stage needs, UpdateAI reads it every frame, orbs report back through two callbacks, and Update
 * feeds summed target health to the health bar.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class BossBigGun : MonoBehaviour {

	/// <summary>
	/// Stages run in this order; CalcCurrentHealth relies on WaitToDie and Killed being the last
	/// two values.
	/// </summary>
	public enum EStage
	{
		Invalid,
		Appear,
		PhasePart1,
		PhasePart2,
		WaitToDie,
		Killed
	}
	
	// Binding variables
	public GameObject m_wing_template;
	public GameObject m_small_target_template;
	/// <summary>
	/// Filled by Rebuild from the wings found under m_body_container; m_wing_targets holds one
	/// target per wing, in the same order.
	/// </summary>
	public BossBigGunWing[] m_wings;
	public BossBigGunWingTarget[] m_wing_targets;
	public BossBigGunSmallTarget[] m_small_targets;
	public GameObject m_body_container;
	public GameObject m_target_container;
	public GameObject m_barrel;
	public GameObject m_ammo_fill;
	public Transform m_body_spawn_pivot;
	public Transform m_barrel_spawn_pivot;
	/// <summary>
	/// Top and bottom spikes of the first two wings, swung by AnimateWings with one running time
	/// per spike in m_wing_animate_times.
	/// </summary>
	public Transform[] m_animated_wings;
	public float[] m_wing_animate_times;
	public int m_num_targets;

	// Config variables
	public float m_wing_target_max_shield = 100.0f;			// maximum shield that a target can have
	public float m_wing_target_shield_recharge_pause = 5.0f;	// pause between destroying a shield and it starting to re-regenerate
	public float m_wing_target_shield_recharge_rate = 100.0f;		// the speed at which shields will regenerate once active
	public float m_wing_target_deactivate_time = 5.0f;		// the time that a target will remain disabled for if destroyed
	public float m_wing_target_health;
	public float m_wing_target_score = 10;
	public float m_wing_target_multiplier = 1;

	/// <summary>
	/// How many times the wing targets must all be killed in each phase's first part; with 3, the
	/// wings are revived twice before part two starts.
	/// </summary>
	public int m_wing_reactivates = 3;

	public float m_small_target_deactivate_time = 5.0f;		// the time that a target will remain disabled for if destroyed
	public float m_small_target_health;
	public float m_small_target_score = 10;
	public float m_small_target_multiplier = 1;

	
	/// <summary>
	/// Per-phase tuning: part one uses the spawn interval, counts and bullet spread, part two uses
	/// the orb fields, and both use m_move_speed_scale.
	/// </summary>
	[System.Serializable]
	public class Phase
	{
		public float m_spawn_interval = 1.0f;
		public int m_bullet_spawn_count = 3;
		public float m_bullet_spread = 5.0f;
		public int m_enemy_spawn_count = 4;
		public float m_move_speed_scale = 1.0f;
		
		public float m_orb_spawn_interval = 1.0f;
		public int m_orb_count = 8;
		public float m_orb_fire_interval = 0.25f;
	}
	/// <summary>
	/// Indexed directly by m_current_phase, so it needs at least one entry.
	/// </summary>
	public Phase[] m_phases;

	// These are public for debugging purposes
	public EStage m_stage;
	public float m_time_in_stage;
	/// <summary>
	/// Time along the loop path; CalcLoopPosition wraps it by m_loop_length, so it can keep
	/// growing.
	/// </summary>
	public float m_time_moving;
	public int m_current_phase;
	
	// Orb and spawn configs
	public float m_orb_spawn_distance = 10.0f;
	public float m_orb_spawn_spread = 180.0f;
	
	public float m_vfx_pre_phase1_fire_delay = 0.25f;
	public float m_vfx_pre_phase2_fire_delay = 0.25f;
	
	public EnemyConfig m_phase1_enemy;
	public EnemyConfig m_phase1_bullet;
	
	public EnemyConfig m_phase2_enemy;
	
	public EnemyConfig m_orb_enemy;

	// Effects to be spawned
	public GameObject m_vfx_target_hit;
	public GameObject m_vfx_target_reactivate;
	public GameObject m_vfx_target_die;
	public GameObject m_vfx_target_death_smoke;
	public GameObject m_vfx_target_undie;
	public GameObject m_vfx_spawn_enemy;
	
	public GameObject m_vfx_small_target_hit;
	public GameObject m_vfx_small_target_reactivate;
	public GameObject m_vfx_small_target_die;
	public GameObject m_vfx_small_target_death_smoke;
	
	public GameObject m_vfx_pre_phase1_fire;
	public GameObject m_vfx_pre_phase2_fire;
	public GameObject m_vfx_wait_for_ammo;
	
	// Private variables
	private enemy m_enemy_component;
	private Rigidbody2D	m_body;
	/// <summary>
	/// Stage time at which the next spawn may happen, compared against m_time_in_stage.
	/// </summary>
	private float m_next_spawn_time;
	private int	m_wing_reactivations;
	/// <summary>
	/// In part one counts spawned enemies and bullets; in part two counts orbs while spawning and
	/// shots while firing. InitSpawnCounters resets it.
	/// </summary>
	private int	m_num_spawned;
	private int	m_orbs_destroyed;
	private int m_orbs_collected;
	private bool m_orbs_spawning;
	/// <summary>
	/// Picked at random after each part-one spawn; true means the next spawn is a bullet fan.
	/// </summary>
	private bool m_phase1_spawn_bullets_next;
	
	private GameObject m_vfx_pre_phase1_fire_instance;
	private GameObject m_vfx_pre_phase2_fire_instance;
	private GameObject m_vfx_wait_for_ammo_instance;

	
	// Use this for initialization
	void Start ()
	{	
		m_enemy_component = GetComponent<enemy>();
		// m_body must be set before ChangeStage, which moves it with MovePosition when entering
		// Appear.
		m_body = GetComponent<Rigidbody2D>();

		Rebuild();
		
		m_enemy_component.destroy_when_off_screen = false;
		
		ChangeStage(EStage.Appear);
		
		// UpdateAI runs as a single coroutine that advances once per frame.
		StartCoroutine( UpdateAI() );
	}

	// Taken again from the pool, the boss starts over from its first stage as in Start. Its parts
	// are built already and reset their health in their own OnEnable, so it does not Rebuild.
	void OnEnable ()
	{
		// Before Start has run the body is unset, so the first enable is left to Start.
		if (m_body == null)
			return;
		// Forcing Invalid makes ChangeStage run even if the stage was already Appear, and leaving
		// Invalid resets the ammo fill and phase index.
		m_stage = EStage.Invalid;
		ChangeStage(EStage.Appear);
		m_vfx_pre_phase1_fire_instance.SetActive(false);
		m_vfx_pre_phase2_fire_instance.SetActive(false);
		m_vfx_wait_for_ammo_instance.SetActive(false);
		StartCoroutine( UpdateAI() );
	}

	// Update is called once per frame
	void Update () {
		if (Application.isPlaying == true) {
			if (UI2BossHealthBox.instance != null) {
				UI2BossHealthBox.instance.m_active_boss = gameObject;
				// Max and current health are recomputed from the targets every frame.
				UI2BossHealthBox.instance.m_boss_max_health = CalcMaxHealth();
				UI2BossHealthBox.instance.m_boss_current_health = CalcCurrentHealth();
			}
		}
	}
	
	public void Rebuild()
	{
		// Find all wings
		BossBigGunWing[] wings = m_body_container.GetComponentsInChildren<BossBigGunWing>();

		// Each wing placed under the container is swapped for a fresh pooled copy of
		// m_wing_template at the same local position and scale.
		for (int i = 0; i < wings.Length; ++i)
		{
			Vector3 pos = wings[i].transform.localPosition;
			Vector3 scale = wings[i].transform.localScale;	
			Utils.DestroyObject(wings[i].gameObject);
			GameObject wing = Pools.Alloc(m_wing_template, m_body_container.transform, Pools.AllocFlags.ACTIVATE);
			wing.transform.parent = m_body_container.transform;
			wing.transform.localPosition = pos;
			wing.transform.localScale = scale;
			// The index in the name matches the wing's slot in m_wings.
			wing.name = "Wing_" + i.ToString();
			wing.SetActive(true);
			wings[i] = wing.GetComponent<BossBigGunWing>();
		}
		m_wings = wings;
		// One target per wing, found as a child of that wing.
		m_wing_targets = m_wings.Select( a => a.GetComponentInChildren<BossBigGunWingTarget>() ).ToArray();
		
		for (int i = 0; i < m_wing_targets.Length; ++i)
		{
			// Each target gets its own death smoke effect, parented and zeroed onto it; if
			// Explosion.Create returns null the target gets none.
			GameObject go = Explosion.Create(m_vfx_target_death_smoke, m_wing_targets[i].transform.position);
			if (go != null)
			{
				go.transform.parent = m_wing_targets[i].transform;
				Utils.ResetLocalTransform(go.transform);
				m_wing_targets[i].m_death_smoke = go;
			}
		}
		
		// Fixed at four spikes from the first two wings, so at least two wings, each with TopSpike
		// and BotSpike children, are needed.
		m_animated_wings = new Transform[4];
		m_animated_wings[0] = m_wings[0].transform.FindChild("TopSpike");
		m_animated_wings[1] = m_wings[0].transform.FindChild("BotSpike");
		m_animated_wings[2] = m_wings[1].transform.FindChild("TopSpike");
		m_animated_wings[3] = m_wings[1].transform.FindChild("BotSpike");
		m_wing_animate_times = new float[4];
		
		// Find all small targets
		BossBigGunSmallTarget[] sm_targets = m_target_container.GetComponentsInChildren<BossBigGunSmallTarget>();
		// Small targets are rebuilt the same way as wings, from m_small_target_template.
		for (int i = 0; i < sm_targets.Length; ++i)
		{
			Vector3 pos = sm_targets[i].transform.localPosition;
			Vector3 scale = sm_targets[i].transform.localScale;
			Utils.DestroyObject(sm_targets[i].gameObject);
			GameObject go = Pools.Alloc(m_small_target_template, m_target_container.transform, Pools.AllocFlags.ACTIVATE);
			go.transform.parent = m_target_container.transform;
			go.transform.localPosition = pos;
			go.transform.localScale = scale;
			go.name = "SmallTarget_" + i.ToString();
			go.SetActive(true);
			sm_targets[i] = go.GetComponent<BossBigGunSmallTarget>();
		}
		m_small_targets = sm_targets;
		
		for (int i = 0; i < m_small_targets.Length; ++i)
		{
			GameObject go = Explosion.Create(m_vfx_small_target_death_smoke, m_small_targets[i].transform.position);
			if (go != null)
			{
				go.transform.parent = m_small_targets[i].transform;
				Utils.ResetLocalTransform(go.transform);
				m_small_targets[i].m_death_smoke = go;
			}
		}
		
		// Create pool instances for imperitive prefabs so we don't get garbage collected as much
		m_vfx_pre_phase1_fire_instance = Pools.Alloc(m_vfx_pre_phase1_fire, Pools.AllocFlags.ACTIVATE);
		// Each effect instance is parented to a spawn pivot, zeroed and hidden; the stages only
		// toggle it active from here on.
		m_vfx_pre_phase1_fire_instance.transform.parent = m_barrel_spawn_pivot.transform;
		Utils.ResetLocalTransform(m_vfx_pre_phase1_fire_instance.transform);
		m_vfx_pre_phase1_fire_instance.SetActive(false);
		m_vfx_pre_phase2_fire_instance = Pools.Alloc(m_vfx_pre_phase2_fire, Pools.AllocFlags.ACTIVATE);
		m_vfx_pre_phase2_fire_instance.transform.parent = m_barrel_spawn_pivot.transform;
		Utils.ResetLocalTransform(m_vfx_pre_phase2_fire_instance.transform);
		m_vfx_pre_phase2_fire_instance.SetActive(false);
		m_vfx_wait_for_ammo_instance = Pools.Alloc(m_vfx_wait_for_ammo, Pools.AllocFlags.ACTIVATE);
		m_vfx_wait_for_ammo_instance.transform.parent = m_body_spawn_pivot.transform;
		Utils.ResetLocalTransform(m_vfx_wait_for_ammo_instance.transform);
		m_vfx_wait_for_ammo_instance.SetActive(false);
	}


	//
	//  PATH EVALUATION
	//


	// This function flips an x-component of the provided vector
	Vector3 NegX(Vector3 v)
	{
		v.x = -v.x;
		return v;
	}

	// The path that it travels
	Vector3 EvaluatePath(float t)
	{
		// Start sits on x = 0 at m_path_y, the mid points are offset vertically from that height,
		// and NegX mirrors points to the left side.
		Vector3 start = new Vector3(0, m_path_y);
		Vector3 m0 = new Vector3(m_path_mid0_x, m_path_mid0_y + m_path_y);
		Vector3 edge = new Vector3(m_path_edge_x, m_path_y);
		Vector3 m1 = new Vector3(m_path_mid1_x, m_path_mid1_y + m_path_y);
		
		// Determine all points based on path type
		Vector3[] points;
		if (m_figure_of_8 == true)
		{
			// Figure of 8: right lobe, back through the centre, then the mirrored left lobe, eight
			// points in all.
			points = new Vector3[] { start, m0, edge, m1, start, NegX(m0), NegX(edge), NegX(m1) };
		}
		else
		{
			// Loop: six points round both sides that never pass through the centre.
			points = new Vector3[] { m0, edge, m1, NegX(m1), NegX(edge), NegX(m0) };
		}
		
		// Calculate the path
		float num_points = points.Length;
		// t in 0..1 picks a segment and a position in it; with eight points, t = 0.3 gives scale_t
		// 2.4, the segment points[2] to points[3], at interp 0.4.
		float scale_t = t * num_points;
		float floor_t = Mathf.Floor(scale_t);
		float interp_t = scale_t - floor_t;
		int	int_t = (int)floor_t;
		float srcScale = m_smoothness;
		float dstScale = m_smoothness;
		// Neighbour indices wrap modulo the count, so the path is closed; at t = 1, int_t equals
		// the count and wraps to points[0] with interp 0, the same point as t = 0.
		Vector3 p0 = points[(int_t + points.Length - 1) % points.Length];
		Vector3 p1 = points[(int_t + 0) % points.Length];
		Vector3 p2 = points[(int_t + 1) % points.Length];
		Vector3 p3 = points[(int_t + 2) % points.Length];
		// Each tangent adds the unit directions into and out of its end point, each scaled by
		// m_smoothness, so larger values round the corners more regardless of segment length.
		Vector3 p1p = (p1 - p0).normalized * srcScale + (p2 - p1).normalized * dstScale;
		Vector3 p2p = (p2 - p1).normalized * srcScale + (p3 - p2).normalized * dstScale;
		return Hermite.Eval(p1, p1p, p2, p2p, interp_t);
	}
	
	// Draw a line along the points described for this enemy
	void DrawHermiteLoop()
	{
		GizmoUtils.PushColour(Color.white);
		Vector3 last_pos = EvaluatePath(1.0f);
		for (int i = 0; i < 100; ++i)
		{
			// Dividing by 99 makes the last sample exactly t = 1, closing the drawn loop.
			float t = i / (100 - 1.0f);
			Vector3 pos = EvaluatePath(t);
			GizmoUtils.DrawLine2D(last_pos, pos, 0);
			last_pos = pos;
		}
		GizmoUtils.PopColour();
	}
	
	public void OnDrawGizmos()
	{
		DrawHermiteLoop();
	}


	//
	//  MOVEMENT
	//


	/// Offset from the ground that we should spawn at
	Vector3 CalcAppearOffset(float t = 0.0f)
	{
		// t = 0 gives the full m_appear_height above the path and t = 1 gives none; with height
		// 20, t = 0.5 gives 10.
		return Vector3.up * (1.0f - t) * m_appear_height;
	}


	private Vector2 CalcLoopPosition()
	{
		// Wraps path time into one loop; with length 10, m_time_moving 23 maps to 3 and t = 0.3.
		float pos = Mathf.Repeat(m_time_moving, m_loop_length);
		return EvaluatePath(pos / m_loop_length);
	}


	public float m_path_y = 10.0f;
	public float m_path_mid0_x = 5.0f;
	public float m_path_mid0_y = 5.0f;
	public float m_path_edge_x = 15.0f;
	public float m_path_mid1_x = 5.0f;
	public float m_path_mid1_y = -5.0f;
	
	public float m_smoothness = 5.0f;
	
	public float m_loop_length = 10.0f;
	
	public float m_appear_height = 20.0f;
	public float m_appear_time = 5.0f;
	
	
	// Selects the figure of 8 path; otherwise an elliptical loop is used
	public bool m_figure_of_8 = true;
	
	private void FastForwardLoopToPosition0()
	{
		// Samples one loop in 1/60 s steps and keeps the best sample's time, the centre crossing
		// (smallest |x|) for the figure of 8 or the highest point for the loop, leaving
		// m_time_moving at it.
		float chosenMoveTime = 0.0f;
		if (m_figure_of_8 == true)
		{
			float closestX = float.MaxValue;
			m_time_moving = 0.0f;
			while (m_time_moving <= m_loop_length)
			{
				Vector3 vec = CalcLoopPosition();
				float AbsX = Mathf.Abs(vec.x);
				if (AbsX < closestX)
				{
					closestX = AbsX;
					chosenMoveTime = m_time_moving;
				}
				m_time_moving += (1.0f/60.0f);
			}
		}
		else
		{
			// Starts at 0, so a loop lying wholly at or below y = 0 leaves the chosen time at 0.
			float closest = 0.0f;
			m_time_moving = 0.0f;
			while (m_time_moving <= m_loop_length)
			{
				Vector3 vec = CalcLoopPosition();
				float y = vec.y;
				if (y > closest)
				{
					closest = y;
					chosenMoveTime = m_time_moving;
				}
				m_time_moving += (1.0f/60.0f);
			}
		}
		m_time_moving = chosenMoveTime;
	}

	// Let physics do the moving
	private void MoveToLoopPosition()
	{
		m_body.MovePosition(CalcLoopPosition());
	}


	//
	//  ANIMATION
	//
	
	private void AnimateWings()
	{
		for (int i = 0; i < 4; ++i)
		{			
			float anim_time = m_wing_animate_times[i];
			// Even and odd spikes swing in opposite directions, a 3 degree sine at 4 radians per
			// second of each spike's own running time.
			float dir = (i % 2 == 0) ? 1 : -1;
			m_animated_wings[i].localEulerAngles = new Vector3(0, 0, dir * Mathf.Sin(anim_time*4.0f) * 3.0f);
			
			// Add some jitter to the angle of the wing spike when it's moving to attack
			float multiplier = 1.0f;
			if (m_stage == EStage.WaitToDie)
			{
				// In WaitToDie each spike's clock advances by a random fraction of the frame time,
				// so the spikes fall out of step.
				multiplier = Random.Range(0.25f, 1.0f);
			}
			
			m_wing_animate_times[i] += Time.deltaTime * multiplier;
		}
	}
	

	//
	//  STAGE HANDLING
	//


	public void ChangeStage(EStage new_stage)
	{
		// Re-entering the current stage does nothing, so the entry setup below runs only on a real
		// change.
		if (m_stage == new_stage)
			return;

		// Allow "leaving a stage" cleanup
		switch(m_stage)
		{
		case EStage.Invalid:
			// Leaving Invalid empties the ammo fill and restarts from the first phase.
			m_ammo_fill.transform.localScale = new Vector3(1.0f, 0, 1.0f);
			m_current_phase = 0;
			break;
		}
		
		EStage old_stage = m_stage;
		m_stage = new_stage;
		// Stage time restarts from zero; spawn times and the appear descent are measured against
		// it.
		m_time_in_stage = 0.0f;
		
		switch(new_stage)
		{
		case EStage.Appear:
			// Teleport to a good position in the loop just above the ground
			FastForwardLoopToPosition0();
			// FastForwardLoopToPosition0 sets m_time_moving, then the body is placed
			// m_appear_height above that path point.
			m_body.MovePosition( CalcLoopPosition() + (Vector2)CalcAppearOffset() );
			break;
		
		case EStage.PhasePart1:
			Phase phase1 = m_phases[m_current_phase];
			// The first spawn comes one second into the stage, and it is enemies because the
			// bullet flag is cleared below.
			InitSpawnCounters(1.0f);
			m_wing_reactivations = 0;
			// Targets get full health at the start of every phase's first part; small targets are
			// then kept off until part two.
			for (int i = 0; i < m_wing_targets.Length; ++i)
			{
				m_wing_targets[i].m_health = m_wing_target_health;
			}
			for (int i = 0; i < m_small_targets.Length; ++i)
			{
				m_small_targets[i].m_health = m_small_target_health;
			}
			DisableSmallTargets();
			m_phase1_spawn_bullets_next = false;
			break;
		
		case EStage.PhasePart2:
			Phase phase2 = m_phases[m_current_phase];
			InitSpawnCounters(1.0f);
			// Part two starts by spawning orbs, with both orb counters zeroed.
			m_orbs_destroyed = 0;
			m_orbs_collected = 0;
			m_orbs_spawning = true;
			DisableWingTargets();
			break;
		
		case EStage.WaitToDie:
			for (int i = 0; i < m_wing_targets.Length; ++i)
			{
				// Each wing target is set to health 1 for the final stage, which ends once
				// IsKilled reports all of them.
				m_wing_targets[i].m_health = 1;
			}
			break;
		
		default:
			break;
		}
	}
	

	//
	//  AI DOING STUFF
	//


	private void MoveAmmoFillTowards(float t)
	{
		// Moves the fill's y scale towards t at 5 units per second; going from 0 to 0.5 takes 0.1
		// s.
		m_ammo_fill.transform.localScale = Vector3.MoveTowards(m_ammo_fill.transform.localScale, new Vector3(1.0f, t, 1.0f), Time.deltaTime * 5.0f);
	}
	
	public void PointRoughlyAtGun()
	{
		Vector2 dir = m_body.position - Utils.V2(gun.instance.transform.position);
		// Atan2(-dir.x, dir.y) measures the angle from straight up; with the gun directly below,
		// dir.x is 0 and the angle is 0.
		float face_angle = Mathf.Atan2(-dir.x, dir.y);
		// Rad2Deg turns radians into degrees; halving it makes the body tilt only half way
		// towards the gun.
		m_body.rotation = face_angle * Mathf.Rad2Deg * 0.5f;
		
		// The barrel's up axis is set to the direction from the gun to the barrel.
		m_barrel.transform.rotation = Quaternion.LookRotation(Vector3.forward, m_barrel.transform.position - gun.instance.transform.position);
	}
		
	IEnumerator DoMoveFor(float time, float speed_scale)
	{
		// Each frame moves along the path at speed_scale, aims and animates, and disables any
		// targets the current stage does not use.
		while(time > 0)
		{
			MoveToLoopPosition();
			PointRoughlyAtGun();
			if (m_stage != EStage.PhasePart1)
			{
				DisableWingTargets();
			}
			if (m_stage != EStage.PhasePart2)
			{
				DisableSmallTargets();
			}
			// m_time_in_stage is not advanced here, so while UpdateAI waits on this coroutine,
			// stage time and spawn timing stand still.
			m_time_moving += Time.deltaTime * speed_scale;
			time -= Time.deltaTime;
			AnimateWings();
			yield return null;
		}
	}
	
	Coroutine MoveFor(float time, float speed_scale)
	{
		return StartCoroutine(DoMoveFor(time, speed_scale));
	}
	
	Coroutine PauseFor(float time)
	{
		// Speed zero keeps the boss on its current path point while it still aims and animates.
		return MoveFor(time, 0.0f);
	}

	public IEnumerator UpdateAI()
	{
		// One pass per frame: run the current stage, then add the frame time to m_time_in_stage;
		// yielding on MoveFor or PauseFor holds the pass until that coroutine ends.
		while(true)
		{
			AnimateWings();
			switch(m_stage)
			{
			case EStage.Appear:
				PointRoughlyAtGun();
				// Descends from above the path over m_appear_time, then starts the first phase.
				if (m_time_in_stage < m_appear_time)
				{
					m_body.MovePosition(CalcLoopPosition() + (Vector2)CalcAppearOffset(m_time_in_stage / m_appear_time));
				}
				else
				{
					ChangeStage(EStage.PhasePart1);
				}
				break;
			
			case EStage.PhasePart1:
				// Each frame: hide the ammo effect, aim, keep small targets off and move. The
				// pre-fire effect shows when a bullet fan is due within
				// m_vfx_pre_phase1_fire_delay; with the next spawn at 3.0 and delay 0.25 it shows
				// from 2.75. Then spawn and advance along the path.
				Phase phase = m_phases[m_current_phase];
				
				// Disable ammo filling indicator
				m_vfx_wait_for_ammo_instance.SetActive(false);
				
				// Move indicator to show nothing
				MoveAmmoFillTowards(0.0f);
				
				// Point at the gun
				PointRoughlyAtGun();
				
				// Disable small targets
				DisableSmallTargets();
				
				// Move
				MoveToLoopPosition();
				
				// Fire bullets (interval)
				m_vfx_pre_phase1_fire_instance.SetActive( m_phase1_spawn_bullets_next && ( (m_next_spawn_time - m_time_in_stage) < m_vfx_pre_phase1_fire_delay ) );
				
				// Spawn enemies/bullets
				UpdateSpawnCounters();
				
				// AI movement
				m_time_moving += Time.deltaTime * phase.m_move_speed_scale;
				
				// Check for phase completion
				{
				int num_alive = 0;
				for (int i = 0; i < m_wing_targets.Length; ++i)
				{
					if (m_wing_targets[i].IsKilled() == false)
					{
						num_alive++;
					}
				}

					if (num_alive == 0)
					{
						// With m_wing_reactivates 3, the wings revive at 0 and 1 reactivations and
						// part two starts after the third kill.
						if (m_wing_reactivations < (m_wing_reactivates - 1))
						{
							// Pause while the wings re-appear
							yield return MoveFor(1.0f, phase.m_move_speed_scale);
							
							// Re-activate all the wing targets
							for (int i = 0; i < m_wing_targets.Length; ++i)
							{
								
								// Revived wings get full health and full shield.
								m_wing_targets[i].m_health = m_wing_target_health;
								m_wing_targets[i].m_shield_level = m_wing_target_max_shield;
								Explosion.Create(m_vfx_target_undie, m_wing_targets[i].transform.position, Vector2.zero, 1.0f);
							}
							m_wing_reactivations++;
						}
						else
						{
							ChangeStage(EStage.PhasePart2);
						}
					}
				}				
				break;
			
			case EStage.PhasePart2:
				Phase phase2 = m_phases[m_current_phase];
				DisableWingTargets();
				MoveToLoopPosition();
				PointRoughlyAtGun();
				// The fill shows collected orbs out of the phase's orb count; 4 of 8 gives 0.5.
				MoveAmmoFillTowards((float)m_orbs_collected / phase2.m_orb_count);
				
				if (m_orbs_spawning == true)
				{
					m_vfx_wait_for_ammo_instance.SetActive(true);
					// Once every orb is spawned, the boss waits until each spawned orb has been
					// reported disabled, shows the pre-fire effect for
					// m_vfx_pre_phase2_fire_delay, then switches to firing.
					if (UpdateSpawnCounters())
					{
						if (m_orbs_destroyed == m_num_spawned)
						{
							m_vfx_pre_phase2_fire_instance.SetActive(true);
							yield return PauseFor(m_vfx_pre_phase2_fire_delay);
							m_vfx_pre_phase2_fire_instance.SetActive(false);
							// Firing starts with no delay.
							InitSpawnCounters(0.0f);
							m_orbs_spawning = false;
						}
					}
				}
				else
				{
					m_vfx_wait_for_ammo_instance.SetActive(false);
					// Once one shot per collected orb has been fired, the boss pauses 1.5 s and
					// starts a new orb round; with no orbs collected this happens at once.
					if (UpdateSpawnCounters())
					{
						yield return PauseFor(1.50f);
						
						InitSpawnCounters(0.0f);
						
						m_orbs_spawning = true;
						m_orbs_destroyed = 0;
						m_orbs_collected = 0;
					}
				}
				// Path time advances only while the boss is more than 0.5 units from x = 0, so in
				// part two it travels until it reaches the centre line and stays there.
				if (Mathf.Abs(transform.position.x) > 0.5f)
				{
					m_time_moving += Time.deltaTime * phase2.m_move_speed_scale;
				}
				// Check for phase completion
				{
				int num_alive = 0;
				for (int i = 0; i < m_small_targets.Length; ++i)
				{
					if (m_small_targets[i].IsKilled() == false)
					{
						num_alive++;
					}
				}
	
					if (num_alive == 0)
					{
						// With all small targets down, play the next phase's first part, or go to
						// WaitToDie after the last phase.
						if (m_current_phase < m_phases.Length-1)
						{
							m_current_phase++;
							ChangeStage(EStage.PhasePart1);
						}
						else
						{
							ChangeStage(EStage.WaitToDie);
						}
					}
				}
				
				break;

			case EStage.WaitToDie:
				DisableSmallTargets();
				MoveToLoopPosition();
				// Rocks by up to 5 degrees either way with a 4 s period.
				m_body.rotation = Mathf.Sin(m_time_in_stage*Mathf.PI*2.0f*0.25f) * 5.0f;
				
				// Are we dead yet?
				{
				int num_alive = 0;
				for (int i = 0; i < m_wing_targets.Length; ++i)
				{
					if (m_wing_targets[i].IsKilled() == false)
					{
						num_alive++;
					}
				}
	
					if (num_alive == 0)
					{
						ChangeStage(EStage.Killed);
					}
				}
				break;

			case EStage.Killed:
				// The boss stands still, and Die(true) is called only once the stage is a second
				// old.
				m_body.velocity = Vector2.zero;
				
				// Wait slightly so the last spawned explosions start
				if (IsStagePaused(1.0f))
					break;
				
				// Trigger the overall explosion
				m_enemy_component.Die(true);
				break;
			}

			m_time_in_stage += Time.deltaTime;
			yield return null;
		}
	}


	private bool IsStagePaused(float initial_pause_time)
	{
		// True for the first initial_pause_time seconds of the stage.
		return (m_time_in_stage < initial_pause_time);
	}

	private bool ChangeStageAfter(EStage target_stage, float time)
	{
		// Changes to target_stage once the stage is at least time seconds old, and reports whether
		// it did.
		if (m_time_in_stage >= time)
		{
			ChangeStage(target_stage);
			return true;
		}
		return false;
	}


	//
	//  HEALTH CALCULATION FOR BOSS BAR
	//


	private float CalcHealthPerRound()
	{
		// One phase's worth is wing health for every revive round plus one round of small targets.
		// Wing health 100, 2 wings, 3 rounds, small health 50 and 4 small targets give 800.
		return m_wing_target_health * m_wing_targets.Length * m_wing_reactivates + m_small_target_health * m_small_targets.Length;
	}
	
	private float CalcMaxHealth()
	{
		return CalcHealthPerRound() * m_phases.Length;
	}
	
	private float CalcCurrentHealth()
	{
		// If we're dead the answer is easy
		if (m_stage >= EStage.WaitToDie)
			return 0;
		
		// Calculate health for all of the following stages, and the current one while appearing
		int phases_remaining = m_phases.Length - m_current_phase - (m_stage == EStage.Appear ? 0 : 1);
		float health = CalcHealthPerRound() * phases_remaining;

		if (m_stage == EStage.PhasePart1)
		{
			// Work out for the current stage
			health += m_small_target_health * m_small_targets.Length;
			
			// Add current health for wings
			for (int i = 0; i < m_wing_targets.Length; ++i)
			{
				health += m_wing_targets[i].m_health;
			}
			
			// Calculate number of reactivations remaining
			for (int i = m_wing_reactivations+1; i < m_wing_reactivates; ++i)
			{
				// Adds one full wing round for each revive still to come; with 0 reactivations and
				// 3 rounds, that is two more rounds.
				health += m_wing_target_health * m_wing_targets.Length;
			}
		}
		else if (m_stage == EStage.PhasePart2)
		{
			// No wings in this phase
			// Add current health for small targets
			for (int i = 0; i < m_small_targets.Length; ++i)
			{
				// In part two only the small targets' live health counts; the wings are spent.
				health += m_small_targets[i].m_health;
			}
		}

		return health;
	}
	

	//
	//  HANDLE SPAWNING FOR THE VARIOUS STAGES
	//

	private void InitSpawnCounters(float delay)
	{
		// The delay is counted from the current stage time.
		m_next_spawn_time = m_time_in_stage + delay;
		m_num_spawned = 0;
	}

	private bool UpdateSpawnCounters()
	{
		// Part one spawns on a timer; part two alternates orb rounds with firing rounds.
		Phase phase = m_phases[m_current_phase];
		
		if (m_stage == EStage.PhasePart1)
		{
			// Find out if next spawn time is up!
			if (m_time_in_stage > m_next_spawn_time)
			{
				if (m_phase1_spawn_bullets_next == false)
				{
					// Spawn new enemies
					for (int i = 0; i < phase.m_enemy_spawn_count; i++)
					{
						// Each enemy spawns at the body pivot with its own spawn effect and is
						// activated after SpawnEnemyImmediate.
						Explosion.Create(m_vfx_spawn_enemy, m_body_spawn_pivot.position, m_body_spawn_pivot.up);
						GameObject go = game.SpawnEnemyImmediate(m_phase1_enemy, m_body_spawn_pivot.position, 0.0f);
						go.SetActive(true);
						m_num_spawned++;
					}
				}
				else
				{
					// Spawn new bullets
					float curr_angle = 0.0f;
					for (int i = 0; i < phase.m_bullet_spawn_count; i++)
					{
						float dir = 1.0f;
						// Bullets alternate sides with a widening angle; with spread 5, i = 0, 1,
						// 2, 3, 4 give 0, -5, +5, -10, +10 degrees.
						if (1 == (i % 2))
						{
							curr_angle += phase.m_bullet_spread;
							dir = -1.0f;
						}
						Vector3 shot_dir = Quaternion.AngleAxis(curr_angle * dir, Vector3.forward) * m_barrel_spawn_pivot.up;
						GameObject go = game.SpawnEnemyImmediate(m_phase1_bullet, m_barrel_spawn_pivot.position, 0.0f);
						// Speed is the base speed plus a random amount within half of speed_range
						// either way.
						go.GetComponent<enemy>().starting_velocity = shot_dir * (m_phase1_bullet.GetBaseSpeed() + Random.Range(-m_phase1_bullet.speed_range, m_phase1_bullet.speed_range)*0.5f);
						go.GetComponent<enemy>().starting_angular_velocity = 0.0f;
						go.SetActive(true);
						m_num_spawned++;
					}
					Explosion.Create(m_vfx_spawn_enemy, m_barrel_spawn_pivot.position, m_barrel_spawn_pivot.up);
				}
				
				// Choose which one will be spawned next
				m_phase1_spawn_bullets_next = Random.Range(0.0f, 1.0f) < 0.5f;
				m_next_spawn_time = m_time_in_stage + phase.m_spawn_interval;
			}
			
			// Don't finish this stage until a condition external to the AI has been satisfied
			return false;
		}
		else
		{
			if (m_orbs_spawning)
			{
				// One orb per m_orb_spawn_interval until m_orb_count orbs have been spawned this
				// round.
				if ((m_time_in_stage > m_next_spawn_time) && (m_num_spawned < phase.m_orb_count))
				{
					// Choose a random direction within the spread around forward
					float rand_dir = Random.Range(-0.5f, 0.5f) * m_orb_spawn_spread;
					// With spread 180 the angle lies within 90 degrees of +x; the coin toss below
					// mirrors it to the left side.
					Vector3 dir = (Quaternion.AngleAxis(rand_dir, Vector3.forward) * Vector3.right);
					
					// Right or left?
					if (Random.Range(0.0f, 1.0f) < 0.5f)
						dir.x = -dir.x;
					
					// Spawn enemy on this position round the edge
					Vector3 orb_pos = m_body_spawn_pivot.position + dir*m_orb_spawn_distance;
					GameObject orb_instance = game.SpawnEnemyImmediate(m_orb_enemy, orb_pos, 0.0f);
					// Orbs start moving straight back towards the body pivot, and m_owner lets
					// each orb report back.
					orb_instance.GetComponent<enemy>().starting_velocity = -dir * (m_orb_enemy.GetBaseSpeed() + Random.Range(-m_orb_enemy.speed_range, m_orb_enemy.speed_range) * 0.5f);
					orb_instance.GetComponent<enemy>().starting_angular_velocity = 0.0f;
					orb_instance.GetComponent<BossBigGunOrb>().m_owner = this;
					orb_instance.SetActive(true);
					m_num_spawned++;
					m_next_spawn_time = m_time_in_stage + phase.m_orb_spawn_interval;
				}
							
				// True once all of the round's orbs are spawned.
				return m_num_spawned >= phase.m_orb_count;
			}
			else
			{
				// Spawn a new thing if we have enough orbs
				if ((m_time_in_stage > m_next_spawn_time) && (m_num_spawned < m_orbs_collected))
				{
					// Fire a shot from the barrel
					GameObject orb_instance = game.SpawnEnemyImmediate(m_phase2_enemy, m_barrel_spawn_pivot.position, 0.0f);
					// One shot per collected orb, fired along the barrel pivot's up axis every
					// m_orb_fire_interval seconds.
					orb_instance.GetComponent<enemy>().starting_velocity = m_barrel_spawn_pivot.up * (m_phase2_enemy.GetBaseSpeed() + Random.Range(-m_phase2_enemy.speed_range, m_phase2_enemy.speed_range) * 0.5f);
					orb_instance.GetComponent<enemy>().starting_angular_velocity = 0.0f;
					orb_instance.SetActive(true);
					m_num_spawned++;
					m_next_spawn_time = m_time_in_stage + phase.m_orb_fire_interval;
				}
				// Zero collected orbs makes this true at once.
				return m_num_spawned >= m_orbs_collected;
			}
		}
	}


	//
	//  WING TARGET MANAGEMENT
	//


	private void DisableWingTargets()
	{
		for (int i = 0; i < m_wing_targets.Length; i++)
		{
			// Called every frame outside the wing stage, so the short duration is passed again
			// each time.
			m_wing_targets[i].DeactivateFor(0.1f);
		}
	}


	//
	//  SMALL TARGET MANAGEMENT
	//

	private void DisableSmallTargets()
	{
		for (int i = 0; i < m_small_targets.Length; i++)
		{
			// Same as for the wing targets, while outside part two.
			m_small_targets[i].DeactivateFor(0.1f);
		}
	}
	
	//
	//  ORB CALLBACKS
	//
	
	public void OnOrbReachedBody(BossBigGunOrb orb)
	{
		// A collected orb is killed here and counted; the count sets the ammo fill and how many
		// shots the next firing round fires.
		orb.GetComponent<enemy>().Die(false);
		++m_orbs_collected;
	}
	
	public void OnOrbDestroyed(BossBigGunOrb orb)
	{
		// Called from the orb's OnDisable; part two waits until this count matches the orbs
		// spawned.
		++m_orbs_destroyed;
	}
}
