using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Spawns each wave of the owner's current level over time, and records in arrival order what
/// happened to each human.
/// </summary>
public class Spawner
{
	// The game that owns this spawner
	private game m_owner;
	// The current time that the wavestates have been updated for
	private float m_last_time;
	// The randon number generator state which determines what the game will spawn
	private SpawnerRand m_rand;
	// Array to track the state of humans
	public EHumanState[] m_humans;
	/// <summary>
	/// Human slots are resolved strictly in order through m_next_human, whichever human was
	/// actually saved or killed.
	/// </summary>
	public enum EHumanState
	{
		Incoming,
		Killed,
		Saved
	}
	/// <summary>
	/// Index of the next unresolved human slot. Once it reaches m_humans.Length, further saves or
	/// kills are ignored.
	/// </summary>
	public int m_next_human;

	// Store the state for each wave
	private class WaveState
	{
		public SpawnerRand rand;
		public LevelConfig.Wave wave;
		public int num_spawned;
	}
	/// <summary>
	/// One entry per wave of the current level, rebuilt by OnBeginLevel.
	/// </summary>
	private List<WaveState> wave_states = null;

	// Constructor
	public Spawner(game owner)
	{
		m_owner = owner;
		m_last_time = 0.0f;
	}

	// Get the current time
	public float Time
	{
		get { return m_last_time; }
	}

	// Calculates a random number - uses wave's random state or the global one
	float RandFloat(float min, float max, WaveState wave = null)
	{
		// With a wave state, draws come from that wave's own generator, so they do not shift the
		// global sequence.
		return wave != null ? wave.rand.RandFloat( min, max) : m_rand.RandFloat(min, max);
	}

	// Called when the level has been initialised and the game is about to begin play
	public void OnBeginLevel(float start_time = -1.0f)
	{
		LevelConfig level_config = m_owner.m_current_level;

		if (level_config != null)
		{
			wave_states = new List<WaveState>( level_config.m_waves.Count );
			foreach( LevelConfig.Wave wave in level_config.m_waves )
			{
				var wave_state = new WaveState();
				// Each wave has its own generator seeded from the wave, so a given seed always
				// lays the wave out the same way.
				wave_state.rand = new SpawnerRand( wave.m_rand_seed );
				wave_state.wave = wave;
				// Enemies already due by start_time count as spawned, so starting mid-level does
				// not release them all on the first update. With the default start_time of -1,
				// this is 0 for any wave starting at time 0 or later.
				wave_state.num_spawned = GetTargetSpawnCountForWave( wave, start_time );
				wave_states.Add( wave_state );
			}
		}
		else
		{
			wave_states = new List<WaveState>();
		}

		m_last_time = Mathf.Max( 0.0f, start_time );
		// Fixed seed, so immediate spawns draw the same sequence every level.
		m_rand = new SpawnerRand( 0x82736101 );

		m_humans = new EHumanState[ level_config != null ? level_config.CountHumans() : 0 ];
		for( int i = 0; i < m_humans.Length; i++ )
		{
			m_humans[i] = EHumanState.Incoming;
		}
		m_next_human = 0;
	}

	// Record that a human has been saved
	public void OnHumanSaved()
	{
		if( m_next_human < m_humans.Length )
		{
			m_humans[ m_next_human++ ] = EHumanState.Saved;
		}
	}

	// Record that a human has been killed
	public void OnHumanKilled()
	{
		if( m_next_human < m_humans.Length )
		{
			m_humans[ m_next_human++ ] = EHumanState.Killed;
		}
	}

	// Update the spawning of enemies - call once per frame
	// Returns true only if level is complete
	public bool UpdateSpawning(float time)
	{
		bool waves_complete = true;
		for (int i = 0; i < wave_states.Count; i++)
		{
			// The wave update comes before the &&, so every wave is still updated after an earlier
			// one reports it is unfinished.
			waves_complete = UpdateSpawningForWave(wave_states[i], time) && waves_complete;
		}
		m_last_time = Mathf.Max( 0.0f, time );
		return waves_complete;
	}

	// Force the immediate spawning of an enemy and return its reference
	public GameObject SpawnEnemyImmediate( EnemyConfig enemysettings, Vector2 pos, float ang)
	{
		EnemySpawnSettings settings = BuildEnemySpawnSettings( enemysettings, pos, ang, null );
		// Immediate spawns use a spawn time of zero, where wave spawns use the configured game
		// spawn time.
		settings.spawn_time = 0.0f;
		return SpawnEnemy( settings );
	}

	/// <summary>
	/// Takes an object from the pool and fills it in but leaves activation to the caller.
	/// </summary>
	private GameObject SpawnEnemy( EnemySpawnSettings spawn_settings )
	{
		GameObject enemy_go = Pools.Alloc( game.FindEnemyPrefab( spawn_settings.settings ) );
		enemy enemy_script = enemy_go.GetComponent<enemy>();
		enemy_script.settings = spawn_settings.settings;
		enemy_script.starting_velocity = spawn_settings.velocity;
		enemy_script.starting_angular_velocity = spawn_settings.angularVelocity;
		enemy_script.spawn_time = spawn_settings.spawn_time;
		enemy_script.drops_powerup = spawn_settings.drops_powerup;
		enemy_go.transform.position = spawn_settings.position;
		enemy_go.transform.localScale = Vector3.one * spawn_settings.scale;
		return enemy_go;
	}

	// Determine how many of each enemy should be in the game now
	private int GetTargetSpawnCountForWave( LevelConfig.Wave wave, float time )
	{
		// m_frequency is enemies per second. Example: frequency 2, start 10, length 5 gives
		// ceil(2*1.2)=3 at time 11.2 and 10 after time 15.
		if( time < wave.m_start )
		{
			// Not yet!
			return 0;
		}
		// A zero length releases (int)m_frequency enemies at once, truncated rather than rounded
		// up.
		if( wave.m_length == 0.0f )
		{
			// Force everything out at once
			return (int)wave.m_frequency;
		}
		if( time - wave.m_start > wave.m_length )
		{
			// Spawn everything
			return (int)Mathf.Ceil( wave.m_frequency * wave.m_length );
		}
		else
		{
			return (int)Mathf.Ceil( wave.m_frequency * ( time - wave.m_start ) );
		}
	}
	private int GetTotalSpawnCountForWave( LevelConfig.Wave wave )
	{
		// float.MaxValue passes every time test, so this gives the count once the wave has fully
		// played out.
		return GetTargetSpawnCountForWave( wave, float.MaxValue );
	}

	// Determine the start position and velocity of the enemy being spawned
	private EnemySpawnSettings BuildEnemySpawnSettings( EnemyConfig enemysettings, Vector2 pos, float ang, WaveState wavestate_overrides )
	{
		EnemySpawnSettings settings = new EnemySpawnSettings();

		LevelConfig.Wave wave = wavestate_overrides == null ? null : wavestate_overrides.wave;
		SpawnerRand rand = wavestate_overrides == null ? m_rand : wavestate_overrides.rand;

		settings.settings = enemysettings;
		// Only the first enemy of a wave (num_spawned 0) can carry the wave's powerup.
		if (wavestate_overrides != null && wavestate_overrides.num_spawned == 0 && (wavestate_overrides.wave.m_drops_powerup != null))
		{
			settings.drops_powerup = wavestate_overrides.wave.m_drops_powerup;
		}

		// Apply the wave settings on top as appropriate
		float scale = enemysettings.scale_base;
		float scale_range = enemysettings.scale_range;
		float speed = enemysettings.GetBaseSpeed();
		float speed_range = enemysettings.speed_range;
		Vector2 angle_variance = enemysettings.spawn_angle_variance;
		Vector2 spin = enemysettings.spin;

		// Wave overrides apply only to wave spawns; immediate spawns use the enemy config alone.
		if( wave != null )
		{
			if( wave.m_scale_base_override ) scale = wave.m_scale_base;
			if( wave.m_scale_range_override ) scale_range = wave.m_scale_range;
			if( wave.m_speed_base_override ) speed = wave.m_speed_base;
			if( wave.m_speed_range_override ) speed_range = wave.m_speed_range;
			if( wave.m_spawn_angle_variance_override ) angle_variance = wave.m_spawn_angle_variance;
			if( wave.m_spin_override ) spin = wave.m_spin;
		}

		// Apply initial settings
		settings.position = pos;
		// The draw order here (scale, angle, sign, speed, spin, sign) fixes each seed's outcome.
		// Reordering it changes every seeded wave.
		settings.scale = scale + rand.RandFloat( -scale_range, scale_range );

		// Picks a deviation size within the variance range, then a random sign, so enemies deviate
		// to either side of the aim angle.
		float vel_ang = rand.RandFloat( angle_variance.x * Mathf.Deg2Rad, angle_variance.y * Mathf.Deg2Rad ) * Mathf.Sign( rand.RandFloat(-1.0f,1.0f) );
		float ang2 = ang + vel_ang;
		float sin = Mathf.Sin( ang2 );
		float cos = Mathf.Cos( ang2 );
		// Positions are (sin, cos)*dist, so moving along (-sin, -cos) heads straight back toward
		// the origin when there is no deviation.
		settings.velocity = new Vector2( -sin, -cos ) * ( speed + rand.RandFloat( -speed_range, speed_range ) );
		settings.angularVelocity = rand.RandFloat( spin.x, spin.y ) * Mathf.Sign( rand.RandFloat(-1.0f,1.0f) );

		return settings;
	}

	private EnemySpawnSettings BuildEnemySpawnSettingsForWave( WaveState wave_state )
	{
		LevelConfig.Wave wave = wave_state.wave;
		float spawn_dist = m_owner.enemy_spawn_dist;
		// The distance spread stays 0 unless the wave overrides it.
		float spawn_dist_range = 0.0f;
		if( wave.m_spawn_distance_override )
		{
			spawn_dist = wave.m_spawn_distance;
		}
		if( wave.m_spawn_distance_range_override )
		{
			spawn_dist_range = wave.m_spawn_distance_range;
		}

		float spawn_ang = 0.0f;
		float spawn_lead_ang = 0.0f;
		float spawn_pos_x = 0.0f;
		float spawn_pos_z = 0.0f;
		switch( wave.m_pattern )
		{
		case LevelConfig.SpawnPattern.Random:
		{
			// Random for pos and vel
			float dist = spawn_dist + wave_state.rand.RandFloat( -spawn_dist_range, spawn_dist_range );
			// The position angle is random within the arc, but the shared heading spawn_ang is
			// always the arc midpoint.
			spawn_lead_ang = wave_state.rand.RandFloat( Mathf.Deg2Rad * wave.m_arc.x, Mathf.Deg2Rad * wave.m_arc.y );
			spawn_ang = Mathf.Deg2Rad*(wave.m_arc.x+wave.m_arc.y)/2.0f;
			spawn_pos_x = Mathf.Sin( spawn_lead_ang ) * dist;
			spawn_pos_z = Mathf.Cos( spawn_lead_ang ) * dist;
			break;
		}
		case LevelConfig.SpawnPattern.LowToHigh:
		{
			// Spaced along arc from low to high for pos and fixed for vel
			int total_spawned = GetTotalSpawnCountForWave( wave );
			spawn_ang = Mathf.Deg2Rad*(wave.m_arc.x+wave.m_arc.y)/2.0f;
			if( total_spawned <= 1 )
			{
				// Still in degrees here; converted to radians below.
				spawn_lead_ang = (wave.m_arc.x+wave.m_arc.y)/2.0f;
			}
			else
			{
				// Example: arc 0..90 with 4 enemies gives a step of 30 and angles 0, 30, 60, 90.
				float angstep = (wave.m_arc.y-wave.m_arc.x)/(total_spawned-1);
				spawn_lead_ang = wave.m_arc.x + (angstep*wave_state.num_spawned);
			}
			float dist = spawn_dist + wave_state.rand.RandFloat( -spawn_dist_range, spawn_dist_range );
			spawn_lead_ang = spawn_lead_ang*Mathf.Deg2Rad;
			spawn_pos_x = Mathf.Sin( spawn_lead_ang ) * dist;
			spawn_pos_z = Mathf.Cos( spawn_lead_ang ) * dist;
			break;
		}
		case LevelConfig.SpawnPattern.HighToLow:
		{
			// Spaced along arc from high to low for pos and fixed for vel
			int total_spawned = GetTotalSpawnCountForWave( wave );
			spawn_ang = Mathf.Deg2Rad*(wave.m_arc.x+wave.m_arc.y)/2.0f;
			if( total_spawned <= 1 )
			{
				spawn_lead_ang = (wave.m_arc.x+wave.m_arc.y)/2.0f;
			}
			else
			{
				// Negative step from the high end. Example: arc 0..90 with 4 enemies gives 90, 60,
				// 30, 0.
				float angstep = (wave.m_arc.x-wave.m_arc.y)/(total_spawned-1);
				spawn_lead_ang = wave.m_arc.y + (angstep*wave_state.num_spawned);
			}
			float dist = spawn_dist + wave_state.rand.RandFloat( -spawn_dist_range, spawn_dist_range );
			spawn_lead_ang = spawn_lead_ang*Mathf.Deg2Rad;
			spawn_pos_x = Mathf.Sin( spawn_lead_ang ) * dist;
			spawn_pos_z = Mathf.Cos( spawn_lead_ang ) * dist;
			break;
		}
		case LevelConfig.SpawnPattern.Circle:
		case LevelConfig.SpawnPattern.Circle2:
		{
			// Spaced in a circle centered on the specified arc's
			spawn_ang = Mathf.Deg2Rad*(wave.m_arc.x+wave.m_arc.y)/2.0f;
			// The centre sits at the arc midpoint at spawn_dist. In this pattern spawn_dist_range
			// is the circle radius, not a random spread.
			float ang = (wave.m_arc.x+wave.m_arc.y)/2.0f;
			float center_x = Mathf.Sin( ang*Mathf.Deg2Rad ) * spawn_dist;
			float center_z = Mathf.Cos( ang*Mathf.Deg2Rad ) * spawn_dist;
			int total_spawned = GetTotalSpawnCountForWave( wave );
			if( total_spawned <= 1 )
			{
				spawn_pos_x = center_x;
				spawn_pos_z = center_z;
			}
			else
			{
				// Even spacing round the circle. Example: 4 enemies at 0, 90, 180 and 270 degrees;
				// Circle2 runs the other way.
				float ang2 = (wave_state.num_spawned*2f*Mathf.PI)/(total_spawned);
				if( wave.m_pattern == LevelConfig.SpawnPattern.Circle2 ) ang2 = -ang2;
				spawn_pos_x = center_x + Mathf.Sin( ang2 ) * spawn_dist_range;
				spawn_pos_z = center_z + Mathf.Cos( ang2 ) * spawn_dist_range;
				// Atan2(x, z) matches the (sin, cos) convention, so this is the bearing of the
				// spawn point from the origin.
				spawn_lead_ang = Mathf.Atan2( spawn_pos_x, spawn_pos_z );
			}
			break;
		}
		case LevelConfig.SpawnPattern.Spiral:
		case LevelConfig.SpawnPattern.Spiral2:
		{
			// Spaced in a spiral centered on the specified arc's
			spawn_ang = Mathf.Deg2Rad*(wave.m_arc.x+wave.m_arc.y)/2.0f;
			float ang = (wave.m_arc.x+wave.m_arc.y)/2.0f;
			float center_x = Mathf.Sin( ang*Mathf.Deg2Rad ) * spawn_dist;
			float center_z = Mathf.Cos( ang*Mathf.Deg2Rad ) * spawn_dist;
			int total_spawned = GetTotalSpawnCountForWave( wave );
			if( total_spawned <= 1 )
			{
				spawn_pos_x = center_x;
				spawn_pos_z = center_z;
			}
			else
			{
				// 8 enemies per turn, with the radius growing linearly from 0 to spawn_dist_range.
				// Example: 17 enemies make two turns.
				float spiral_blades = 8.0f;
				float ang2 = (wave_state.num_spawned*2f*Mathf.PI)/(spiral_blades);
				spawn_dist_range = spawn_dist_range * wave_state.num_spawned / (total_spawned-1);
				if( wave.m_pattern == LevelConfig.SpawnPattern.Spiral2 ) ang2 = -ang2;
				spawn_pos_x = center_x + Mathf.Sin( ang2 ) * spawn_dist_range;
				spawn_pos_z = center_z + Mathf.Cos( ang2 ) * spawn_dist_range;
				spawn_lead_ang = Mathf.Atan2( spawn_pos_x, spawn_pos_z );
			}
			break;
		}
		case LevelConfig.SpawnPattern.Top:
		{
			// Spaced across top for pos and fixed for vel
			spawn_ang = 0.0f;
			float wave_base_x = 0.0f;
			float wave_base_z = spawn_dist;
			int total_spawned = GetTotalSpawnCountForWave( wave );
			if( total_spawned <= 1 )
			{
				spawn_pos_x = wave_base_x;
				spawn_pos_z = wave_base_z;
			}
			else
			{
				// Alternates sides while widening. Example: range 10 with 5 enemies gives offsets
				// 0, 2.5, -5, 7.5, -10.
				float ofs = 0.5f * spawn_dist_range * wave_state.num_spawned/(total_spawned-1);
				if( wave_state.num_spawned % 2 == 0 ) ofs = -ofs;
				spawn_pos_x = wave_base_x + ofs;
				spawn_pos_z = wave_base_z;
				spawn_lead_ang = Mathf.Atan2( spawn_pos_x, spawn_pos_z );
			}
			break;
		}
		}

		// Clamp the spawn position to the spawn boundary
		spawn_pos_x = Mathf.Clamp( spawn_pos_x, -m_owner.enemy_spawn_rect_width, m_owner.enemy_spawn_rect_width );
		// Each axis is clamped on its own, so points outside the rectangle slide along its edge,
		// which can flatten formations near it.
		spawn_pos_z = Mathf.Clamp( spawn_pos_z, -m_owner.enemy_spawn_rect_height, m_owner.enemy_spawn_rect_height );

		Vector3 spawn_pos = new Vector3( spawn_pos_x, spawn_pos_z, 0.0f );

		// m_hold_pattern then blends the lead angle toward spawn_ang: 0 keeps each enemy's own
		// bearing and 1 gives all the same heading. The wrap makes the blend turn the short way
		// round.
		if( wave.m_enemy.spawn_velocity == EnemyConfig.SpawnVelocity.TowardsCentre )
		{
			// Make it appear to land half-way up the tower
			spawn_lead_ang = Mathf.Atan2( spawn_pos_x, spawn_pos_z-25.0f );
		}

		// Blend in the angle to aim towards
		spawn_lead_ang += Utils.ModAngleToWithinPi( spawn_ang - spawn_lead_ang ) * wave.m_hold_pattern;

		// Determine the settings they will spawn with
		EnemySpawnSettings settings = BuildEnemySpawnSettings( wave.m_enemy, new Vector2( spawn_pos.x, spawn_pos.y ), spawn_lead_ang, wave_state );
		// Wave spawns use the configured game spawn time.
		settings.spawn_time = game.GameConfig.spawn_time;
		return settings;
	}

	// Determine the start position and velocity of every enemy in the wave
	public EnemySpawnSettings[] CalcAllEnemySpawnSettingsForWave( LevelConfig.Wave wave )
	{
		if( wave.m_enemy == null )
		{
			return new EnemySpawnSettings[0];
		}
		// A fresh state with the wave's seed replays the draws of a run that starts before the
		// wave.
		WaveState wave_state = new WaveState();
		wave_state.num_spawned = 0;
		wave_state.rand = new SpawnerRand( wave.m_rand_seed );
		wave_state.wave = wave;

		int total_spawned = GetTotalSpawnCountForWave(wave);
		EnemySpawnSettings[] settings = new EnemySpawnSettings[total_spawned];
		for( int i = 0; i < total_spawned; i++ )
		{
			settings[i] = BuildEnemySpawnSettingsForWave( wave_state );
			wave_state.num_spawned++;
		}

		return settings;
	}

	// Update the spawning of enemies for the specific wave - return true if the wave has finished spawning
	private bool UpdateSpawningForWave( WaveState wave, float time )
	{
		if( wave.wave != null && wave.wave.m_enemy != null )
		{
			int total_spawn = GetTargetSpawnCountForWave( wave.wave, time );

			// If time jumps ahead, the whole backlog spawns in one frame.
			while( wave.num_spawned < total_spawn )
			{
				EnemySpawnSettings spawn_settings = BuildEnemySpawnSettingsForWave( wave );
				GameObject go = SpawnEnemy( spawn_settings );
				// Activated only after every setting has been applied.
				go.SetActive(true);
				wave.num_spawned++;
			}
		}
		// Completion depends on time alone, even for waves with no enemy.
		return time - wave.wave.m_start >= wave.wave.m_length;
	}
}
