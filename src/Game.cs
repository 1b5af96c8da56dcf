/*
 * Central game controller that other code reaches through the static Instance accessor. Start
 * caches this component, fills the enemy-prefab lookup, registers debug entries, parses
 * rating-dialog text for each country, initialises StateMachine and then loads two scenes
 * additively. Each Update checks for a corner tap that toggles the debug UI, switches image
 * effects from GameSettings and isPlaying, then advances StateMachine. Scores and multipliers are
 * held here: AddScore feeds both totals before ObjectiveTracker and AchievementsManager see the
 * points, and a gun hit resets the multiplier. Level order comes from walking each solar system's
 * tech tree, and kill and point events are passed on to the ComboManager on the combo manager UI
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
using UnityEngine.SceneManagement;
using System.Text;
using System.Text.RegularExpressions;

public class game : MonoBehaviour
{
	public GameObject gun_prefab;

	/// <summary>
	/// Inspector pair that maps an enemy type name to its prefab; Start copies these into
	/// enemy_prefabs_dict, which FindEnemyPrefab reads.
	/// </summary>
	[System.Serializable]
	public class EnemyTypePrefab
	{
		public string type_name;
		public GameObject prefab;
	}

	public List<EnemyTypePrefab> enemy_prefabs;
	public List<WeaponInfo> weapons;

	private Dictionary<string, GameObject> enemy_prefabs_dict;

	public AudioClip start_game_sound;
	public AudioClip game_over_sound;
	public GameObject death_wave_prefab;
	public GameObject player_death_prefab;

	[System.Serializable]
	public class UIObjects
	{
		public GameObject ui;
		public GameObject gameoverui;
		public GameObject levelstartui;
		public GameObject levelendui;
		public GameObject hud;
		public GameObject debugui;
		public GameObject liveupdate;
		public GameObject profileselectui;
		public GameObject changenameui;
		public GameObject mapscreenui;
		public GameObject upgradesui;
		public GameObject hiscoreui;
		public GameObject messageboxui;
		public GameObject uiprojection;
		public GameObject facebookui;
		public GameObject onlinebarui;
		public GameObject shopui;
		public GameObject facebookinvite;
		public GameObject combomanager;
	}

	public UIObjects ui_objects;
	public UISettings ui_settings;

	[System.Serializable]
	public class WeaponInfo
	{
		public WeaponType weapon;
		public Sprite icon;
		public Sprite icon_highlight;
	}

	[System.Serializable]
	public class Effects
	{
		public GameObject shield_hit;
		public GameObject shield_hit_impact_direction;
		public GameObject shield_hit_surface_direction;
		public GameObject cursor_click;
		public GameObject enemy_powerup_glow;
		public GameObject gun_hit;
		public GameObject gun_death;
	}
	public Effects effects;

	public bool invincible { get; set; }

	public bool enable_warp_effects { get; set; }
	public bool draw_warp_shapes { get; set; }
	public bool use_warp_shader { get; set; }
	public bool warp_motion_blur { get; set; }

	// Rating text
	public class RatingDialogText
	{
		public string message;
		public string yes;
		public string no;
		public string remind;
	}

	/// <summary>
	/// One TextAsset per country; Start parses each one into loaded_rating_text, keyed by the
	/// upper-cased text after the first underscore in the asset name.
	/// </summary>
	public List<TextAsset> rating_text;
	public Dictionary<string, RatingDialogText> loaded_rating_text;

	/// <summary>
	/// Each score value lives in a Utils.EncryptedInt64 and is reached only through its current
	/// property; the multiplier starts at 1 and the others start at 0.
	/// </summary>
	Utils.EncryptedInt64 m_encrypted_muliplier_counter = new Utils.EncryptedInt64(0);
	public long muliplier_counter
	{
		get { return m_encrypted_muliplier_counter.current; }
		set { m_encrypted_muliplier_counter.current = value; }
	}

	Utils.EncryptedInt64 m_encrypted_level_score = new Utils.EncryptedInt64(0);
	public long level_score
	{
		get { return m_encrypted_level_score.current; }
		set { m_encrypted_level_score.current = value; }
	}

	Utils.EncryptedInt64 m_encrypted_game_score = new Utils.EncryptedInt64(0);
	public long game_score
	{
		get { return m_encrypted_game_score.current; }
		set { m_encrypted_game_score.current = value; }
	}

	Utils.EncryptedInt64 m_encrypted_multiplier = new Utils.EncryptedInt64(1);
	public long multiplier
	{
		get { return m_encrypted_multiplier.current; }
		set { m_encrypted_multiplier.current = value; }
	}

	public gun gun;
	public float enemy_spawn_dist;
	public float enemy_spawn_rect_width;
	public float enemy_spawn_rect_height;
	public bgnoiseanimator bg_noise;

	public bool isPlaying;
	public bool isInLevelStart;
	public bool isInLevelEnd;

	public bool isGameOver;
	public bool isPaused;

	public int debug_weapon_level = 1;
	public Texture2D cursor;
	public Texture2D hand_closed_cursor;
	public Texture2D hand_open_cursor;

	public float game_start_time;

	/// <summary>
	/// Set by the Finish Level debug button; this class only raises it.
	/// </summary>
	public bool request_finish_level = false;
	public LevelConfig m_requested_level;

	public Spawner m_spawner;
	public LevelConfig m_current_level;
	public GameConfig m_game_config;
	public UpgradeListConfig m_upgrades;
	public SolarSystemConfig m_solarsystems;
	public SolarSystemConfig m_demo_solarsystems;

	/// <summary>
	/// Falls back to a scene search when Start has not stored _instance yet, so callers that run
	/// earlier still get the component, and the result is cached.
	/// </summary>
	static game _instance = null;
	public static game Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<game>();
			}
			return _instance;
		}
	}
	
	public static GameConfig GameConfig { get { return Instance.m_game_config; } }

	public static LevelConfig CurrentLevel
	{
		get { return Instance.m_current_level; }
		set { Instance.m_current_level = value; }
	}
	
	public static Spawner Spawner
	{
		get
		{
			// Created on first access if Start has not made one yet.
			if (Instance.m_spawner == null) Instance.m_spawner = new Spawner(Instance);
			return Instance.m_spawner;
		}
	}
	
	/// <summary>
	/// Looked up with GetComponent on every access, so the tracker must sit on the same GameObject
	/// as this controller.
	/// </summary>
	public static ObjectiveTracker ObjectiveTracker { get { return Instance.GetComponent<ObjectiveTracker>(); } }
	
	public static GameObject FindEnemyPrefab(string type_name)
	{
		// Throws KeyNotFoundException for a name that was not listed in enemy_prefabs, and needs
		// Start to have built the dictionary first.
		return Instance.enemy_prefabs_dict[type_name];
	}

	public static GameObject FindEnemyPrefab(EnemyConfig enemysettings)
	{
		return FindEnemyPrefab(enemysettings.type);
	}

	public static GameObject SpawnEnemyImmediate(EnemyConfig enemysettings, Vector2 pos, float ang)
	{
		// return null if spawner isn't created yet, happens in the tech tree screen
		if (Instance.m_spawner == null) return null;

		return Instance.m_spawner.SpawnEnemyImmediate(enemysettings, pos, ang);
	}

	/// <summary>
	/// Coroutines started here belong to this controller whoever asks, so they stop if this
	/// component's object is disabled or destroyed.
	/// </summary>
	public static Coroutine StartGlobalCoroutine(IEnumerator routine)
	{
		return Instance.StartCoroutine(routine);
	}

	static IEnumerator DestroyObjectAfterRoutine(GameObject obj, float t)
	{
		yield return new WaitForSeconds(t);
		// After the delay the object is returned to Pools rather than destroyed.
		Pools.Free(obj);
	}

	public static void DestroyObjectAfter(GameObject obj, float t)
	{
		StartGlobalCoroutine(DestroyObjectAfterRoutine(obj, t));
	}
	
	public SolarSystemConfig.Entry GetFirstSolarSystem()
	{
		return m_solarsystems.m_solar_systems[0];
	}

	public SolarSystemConfig.Entry GetNextSolarSystem(SolarSystemConfig.Entry solar_system)
	{
		// IndexOf gives -1 for an entry not in the list, so next becomes 0 and the first system is
		// returned; past the last entry the result is null.
		int index = m_solarsystems.m_solar_systems.IndexOf(solar_system);
		int next = index + 1;
		if (next >= 0 && next < m_solarsystems.m_solar_systems.Count)
		{
			return m_solarsystems.m_solar_systems[next];
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Scans every node of every solar system's tree and returns the first system that holds this
	/// level, or null.
	/// </summary>
	public SolarSystemConfig.Entry GetSolarSystemForLevel(LevelConfig level)
	{
		foreach (var solar_system in m_solarsystems.m_solar_systems)
		{
			foreach (TechTreeNode node in solar_system.m_tree.m_nodes)
			{
				if (node.m_data == level)
				{
					return solar_system;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Matches levels by m_id across all trees and skips nodes whose data is not a LevelConfig.
	/// </summary>
	public LevelConfig GetLevel(string id)
	{
		foreach (var solar_system in m_solarsystems.m_solar_systems)
		{
			foreach (TechTreeNode node in solar_system.m_tree.m_nodes)
			{
				LevelConfig level = node.m_data as LevelConfig;
				if (level != null && level.m_id == id)
				{
					return level;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Progression follows only a node's first output; a node with no outputs leads to the first
	/// level of the next solar system, and the end of the last system gives null. For example, if
	/// level A has outputs [B, C], the next level is B.
	/// </summary>
	public LevelConfig GetNextLevel(LevelConfig level)
	{
		var solar_system = GetSolarSystemForLevel(level);
		
		foreach (TechTreeNode node in solar_system.m_tree.m_nodes)
		{
			if (node.m_data == level)
			{
				if (node.m_outputs.Count > 0)
				{
					return node.m_outputs[0].m_data as LevelConfig;
				}
				
				// Are we going tothe next solar system?
				SolarSystemConfig.Entry next_system = GetNextSolarSystem(solar_system);
				
				// Check for a link to the next solar_system
				if (next_system != null)
				{
					return GetFirstLevelInSolarSystem(next_system);
				}
				return null;
			}
		}
		return null;
	}

	/// <summary>
	/// The first node in list order that has no inputs is taken as the system's starting level.
	/// </summary>
	public TechTreeNode GetFirstLevelInSolarSystemNode(SolarSystemConfig.Entry solar_system)
	{
		// Find the first level
		for (int i=0; i<solar_system.m_tree.m_nodes.Count; i++)
		{
			if (solar_system.m_tree.m_nodes[i].m_inputs.Count == 0)
			{
				return solar_system.m_tree.m_nodes[i];
			}
		}
		
		return null;
	}

	public LevelConfig GetFirstLevelInSolarSystem(SolarSystemConfig.Entry solar_system)
	{
		var tree_node = GetFirstLevelInSolarSystemNode(solar_system);
		if (tree_node != null)
		{
			return tree_node.m_data as LevelConfig;
		}
		return null;
	}

	public TechTreeNode GetFirstLevelNode()
	{
		return GetFirstLevelInSolarSystemNode(m_solarsystems.m_solar_systems[0]);
	}

	public LevelConfig GetFirstLevel()
	{
		var tree_node = GetFirstLevelNode();
		if (tree_node != null)
		{
			return tree_node.m_data as LevelConfig;
		}
		return null;
	}

	/// <summary>
	/// True once the active profile records at least one completion of the first system's starting
	/// level.
	/// </summary>
	public bool HasCompletedFirstLevel()
	{
		var first_level = GetFirstLevel();
		if (first_level != null)
		{
			var level_profile = ProfileManager.active_profile.GetOrAddLevel(first_level.m_id);
			return level_profile.completions > 0;
		}
		return false;
	}

	/// <summary>
	/// For each system, walks the first-output chain from its starting node and stops at the first
	/// level with zero completions or at the end of the chain. Each system overwrites the result,
	/// so the last system decides it: if system A has L1 done and L2 not done, and system B's first
	/// level is not done, the answer is B's first level.
	/// </summary>
	public LevelConfig GetFurthestLevel()
	{
		LevelConfig furthest = null;
		
		foreach (var solar_system in m_solarsystems.m_solar_systems)
		{
			var first = GetFirstLevelInSolarSystemNode(solar_system);
			if (first != null)
			{
				var node = first;
				while (node != null)
				{
					LevelConfig level = node.m_data as LevelConfig;
					if (level != null && ProfileManager.active_profile.GetOrAddLevel(level.m_id).completions == 0)
					{
						break;
					}
					
					if (node.m_outputs.Count > 0)
					{
						node = node.m_outputs[0];
					}
					else
					{
						break;
					}
				}
				
				if (node != null)
				{
					furthest = node.m_data as LevelConfig;
				}
			}
		}
		
		return furthest;
	}

	/// <summary>
	/// Unity calls OnPreCull only when the script sits on a camera; the SDF sprite meshes are
	/// rebuilt here so the camera renders this frame's state.
	/// </summary>
	public void OnPreCull()
	{
		SpriteBatchSDF.UpdateMeshes();
	}

	void TestButton(debugmanager.DebugVariable var)
	{
		Debug.Log(var.arg);
	}

	void ClearButton(debugmanager.DebugVariable var)
	{
		debugmanager.RemovePath("Levels");
	}

	/// <summary>
	/// Debug-variable callback: every WarpShape re-checks whether it should be enabled, and the
	/// warp camera's post effects are on only when warp effects and warp motion blur are both on.
	/// </summary>
	void WarpSettingsChanged(debugmanager.DebugVariable var)
	{
		var shapes = FindObjectsOfType<WarpShape>();
		foreach (var shape in shapes)
		{
			shape.RefreshEnabled();
		}

		GameObject warp_camera = GameObject.Find("WarpCamera");
		warp_camera.GetComponent<posteffects>().enabled = enable_warp_effects && warp_motion_blur;
	}

	void Start()
	{
		// The main scene is made active before DoLoadScenes adds the other scenes, so objects
		// created later land in it.
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainScene"));
		
		// Set here as well as lazily in Instance, so later lookups skip the scene search.
		_instance = this;

		// initialize screen layouts for UI
		ScreenManager.Init();
		
		// update the touch cursor
		Cursor.SetCursor(cursor, new Vector2(cursor.width, cursor.height) * 0.5f, CursorMode.Auto);
		
		// Create spawner
		m_spawner = new Spawner(this);
		
		// dictioneryize the enemy prefabs
		enemy_prefabs_dict = new Dictionary<string, GameObject>();
		// Dictionary.Add throws if two entries share a type_name.
		for (int i=0; i<enemy_prefabs.Count; i++)
		{
			enemy_prefabs_dict.Add(enemy_prefabs[i].type_name, enemy_prefabs[i].prefab);
		}

		// These flags are reset to fixed values each time Start runs; invincible is also exposed
		// to the debug menu below.
		invincible = false;
		enable_warp_effects = true;
		use_warp_shader = true;
		draw_warp_shapes = true;
		warp_motion_blur = false;

		// register the debug variables
		debugmanager.Add("Debug/FPS", GetComponent<FPSDisplay>(), "enabled");
		debugmanager.Add("Debug/Touch", GetComponent<TouchPad>(), "showDebug");
		debugmanager.Add("Game/Invincible", this, "invincible");

		// Button callbacks ignore their argument. The death-wave button also hides the debug menu,
		// while Finish Level only raises request_finish_level for other code to act on.
		debugmanager.AddButton("Game/DeathWave", _ => { DeathWave(); debugmanager.Hide(); });

		debugmanager.AddButton("Game/Finish Level", _ => { request_finish_level = true; });

		loaded_rating_text = new Dictionary<string, RatingDialogText>();

		for (int f = 0; f < rating_text.Count; f++)
		{
			TextAsset loaded_text = rating_text[ f ];

			// With no underscore in the name, IndexOf gives -1, so the whole name is used; a name
			// ending in _de gives DE.
			string country_code = loaded_text.name.Substring( loaded_text.name.IndexOf( '_' ) + 1 ).ToUpper();
			// Splitting on both CR and LF with empty entries removed handles either line ending.
			string[] lines = loaded_text.text.Split( new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries );

			RatingDialogText text = new RatingDialogText();

			for (int t = 0; t < lines.Length; t++)
			{
				string line = lines[ t ];
				// Accepts lines of the form "key" = "value" with any spaces around the equals
				// sign; lines that do not match are ignored.
				Match match = Regex.Match( line, @"^\""(.*)\"" *= *\""(.*)\""" );

				if (match.Success)
				{
					string key = match.Groups[ 1 ].Value;
					string value = match.Groups[ 2 ].Value;

					// The %@ placeholder in each value is replaced with the game's title.
					value = value.Replace( "%@", "No Stick Shooter" );

					// The key's leading word picks the field. Keys with other prefixes are
					// dropped, and a field with no matching line stays null.
					if (key.StartsWith( "If" ))
					{
						text.message = value;
					}
					else if (key.StartsWith( "Rate" ))
					{
						text.yes = value;
					}
					else if (key.StartsWith( "No" ))
					{
						text.no = value;
					}
					else if (key.StartsWith( "Remind" ))
					{
						text.remind = value;
					}
				}
			}

			// A later asset with the same country code replaces the earlier one.
			loaded_rating_text[ country_code ] = text;

			StringBuilder sb = new StringBuilder();

			sb.AppendFormat( "Rating translation for '{0}'\n", country_code );
			sb.AppendFormat( "  message: {0}\n", text.message );
			sb.AppendFormat( "  yes: {0}\n", text.yes );
			sb.AppendFormat( "  no: {0}\n", text.no );
			sb.AppendFormat( "  remind: {0}\n", text.remind );

			Debug.Log( sb.ToString() );
		}

		// StateMachine is initialised only after the lookups and debug entries above exist, and
		// the extra scenes then load without blocking Start.
		StateMachine.Init();

		StartCoroutine( DoLoadScenes() );
	}

	IEnumerator DoLoadScenes()
	{
		// Only load scenes once
		if (!SceneManager.GetSceneByName( "BackgroundTests" ).isLoaded)
		{
			// Each scene is skipped if it is already loaded, so running this again adds no second
			// copy; the second load waits for the first to finish.
			yield return SceneManager.LoadSceneAsync( "BackgroundTests", LoadSceneMode.Additive );
		}

		if (!SceneManager.GetSceneByName( "UI2Scene" ).isLoaded)
		{
			yield return SceneManager.LoadSceneAsync( "UI2Scene", LoadSceneMode.Additive );
		}
	}

	void Update()
	{
		// check for debug hot key
		var touchpad = TouchPad.instance;
		// A single touch that begins within 100 pixels of the right edge, with y below 100,
		// toggles the debug UI, the live-update panel and the FPS display together.
		if (touchpad.num_touches == 1 && touchpad.touches[0].phase == TouchPhase.Began)
		{
			var touch_pos = touchpad.touches[0].position;
			if (touch_pos.x > Screen.width-100 && touch_pos.y < 100)
			{
				ui_objects.debugui.SetActive(!ui_objects.debugui.activeSelf);
				ui_objects.liveupdate.SetActive(!ui_objects.liveupdate.activeSelf);
				GetComponent<FPSDisplay>().enabled = !GetComponent<FPSDisplay>().enabled;
			}
		}
		
		// Motion blur and bloom run only while isPlaying and when GameSettings enables them;
		// antialiasing depends on its setting alone.
		GetComponent<MotionBlur>().enabled = isPlaying && GameSettings.bEnableMotionBlur;
		GetComponent<Bloom>().enabled = isPlaying && GameSettings.bEnableBloom;
		GetComponent<Bloom>().quality = GameSettings.bUseExpensiveBloom ? Bloom.BloomQuality.High : Bloom.BloomQuality.Cheap;
		GetComponent<Antialiasing>().enabled = GameSettings.bEnableAntialiasing;

		// StateMachine advances after this frame's effects have been set.
		StateMachine.Update();
	}

	public void AddScore(long amount)
	{
		// level_score must be updated before the tracker call, because RecordPointsAwarded reads
		// level_score rather than the amount passed in.
		level_score += amount;
		game_score += amount;

		ObjectiveTracker.RecordPointsAwarded(amount);
		
		AchievementsManager.OnPointsAwarded(amount);
	}

	public void ResetLevelScore()
	{
		// The multiplier goes back to 1 and its counter to 0 along with the level score, while
		// game_score is kept for the whole run.
		level_score = 0;
		multiplier = 1;
		muliplier_counter = 0;
	}

	public void ResetGameScore()
	{
		game_score = 0;
	}

	public void OnKillEnemy(WeaponType weapon, GameObject _bullet, GameObject _enemy)
	{
		// Each call looks up the ComboManager on the combo manager UI object and forwards the
		// event to it.
		ui_objects.combomanager.GetComponent<ComboManager>().OnKillEnemy( weapon, _bullet, _enemy );
	}
	
	public void OnAwardPoints(WeaponType weapon, Vector2 position, float score, float multiplier)
	{
		ui_objects.combomanager.GetComponent<ComboManager>().OnAwardPoints( weapon, position, score, multiplier );
	}

	public void OnEnemyHitGun(Collider2D collider_hit, GameObject _enemy, float damage=10)
	{
		// A gun hit resets the multiplier and its counter but leaves the level score as it is.
		gun.OnHit( collider_hit, _enemy, damage );

		multiplier = 1;
		muliplier_counter = 0;
	}
	
	void DebugStartLevel(debugmanager.DebugVariable v)
	{
		// Stores the level passed as the debug argument for the game flow to pick up, then closes
		// the debug menu.
		m_requested_level = (LevelConfig)v.arg;
		debugmanager.Hide();
	}

	public GameObject DeathWave()
	{
		// Takes a death-wave object from the pool already activated and returns it.
		return Pools.Alloc(death_wave_prefab, Pools.AllocFlags.ACTIVATE);
	}

	public void DestroyEverything()
	{
		// Enemies, effects, tagged gun and enemy objects and lightning bolts go back to Pools,
		// while bullets and big-gun bullets are destroyed outright. FindObjectsOfType and
		// FindGameObjectsWithTag return only active objects, so objects that are already inactive
		// are left alone.
		var enemies = FindObjectsOfType<enemy>();
		for (int i=0; i<enemies.Length; i++)
		{
			Pools.Free(enemies[i].gameObject);
		}

		var effects = FindObjectsOfType<Effect>();
		for (int i=0; i<effects.Length; i++)
		{
			Pools.Free(effects[i].gameObject);
		}

		var bullets = FindObjectsOfType<bullet>();
		for (int i=0; i<bullets.Length; i++)
		{
			Destroy(bullets[i].gameObject);
		}

		var big_gun_bullets = FindObjectsOfType<BigGunBullet>();
		for (int i=0; i<big_gun_bullets.Length; i++)
		{
			Destroy(big_gun_bullets[i].gameObject);
		}

		var gunobjs = GameObject.FindGameObjectsWithTag("Gun");
		for (int i=0; i<gunobjs.Length; i++)
		{
			if (gunobjs[i] != null)
			{
				Pools.Free(gunobjs[i]);
			}
		}

		var enemyobjs = GameObject.FindGameObjectsWithTag("Enemy");
		for (int i=0; i<enemyobjs.Length; i++)
		{
			if (enemyobjs[i] != null)
			{
				Pools.Free(enemyobjs[i]);
			}
		}

		var lightningobjs = FindObjectsOfType<LightningBolt>();
		for (int i = 0; i < lightningobjs.Length; i++)
		{
			Pools.Free( lightningobjs[ i ].gameObject );
		}
	}
}
