using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-level objective state; BeginLevel must run before any Record call, since m_counters is null
/// until then.
/// </summary>
public class ObjectiveTracker : MonoBehaviour
{
	public enum State
	{
		Normal,		// Doing the objective
		Success,	// Already achieved and impossible to fail
		Fail,		// Already failed and impossible to succeed
	}

	public class ObjectiveCounter
	{
		public LevelConfig.Objective m_objective;
		public State m_state;
		public int m_counter;
		/// <summary>
		/// Set from the profile so stars are only granted the first time an objective is won.
		/// </summary>
		public bool m_previously_completed;
	}

	int m_stars_awarded;
	ObjectiveCounter[] m_counters;

	public ObjectiveCounter[] counters { get { return m_counters; } }
	public int stars_awarded { get { return m_stars_awarded; } }

	public void BeginLevel()
	{
		// Creates the level record in the profile if this is its first play.
		var level_profile = ProfileManager.active_profile.GetOrAddLevel( game.Instance.m_current_level.m_id );

		m_stars_awarded = 0;
		m_counters = new ObjectiveCounter[game.CurrentLevel.m_objectives.Length];
		for (int i=0; i<game.CurrentLevel.m_objectives.Length; i++)
		{
			m_counters[i] = new ObjectiveCounter();
			m_counters[i].m_objective = game.CurrentLevel.m_objectives[i];
			m_counters[i].m_state = State.Normal;
			m_counters[i].m_counter = 0;
			m_counters[i].m_previously_completed = level_profile.IsObjectiveComplete( i );
		}
	}

	/// <summary>
	/// Same resolution rules as EndLevel but without changing counters, awarding stars or saving,
	/// so it can be shown before the level is finalized.
	/// </summary>
	public State[] GetEndOfLevelObjectiveStates()
	{
		State[] states = new State[m_counters.Length];

		for (int i = 0; i < m_counters.Length; i++)
		{
			// Fail or success objectives don't need any further processing. Copy them over
			// Fail or succeed states shouldn't have been set yet, but it's fine anyway
			if (m_counters[ i ].m_state == State.Normal)
			{
				switch (m_counters[ i ].m_objective.m_type)
				{
				// If we are incomplete and it's one of these objectives, we fail this objective at the end
				case LevelConfig.ObjectiveType.Score:
				case LevelConfig.ObjectiveType.SimultaneousKills:
				case LevelConfig.ObjectiveType.TotalKills:
				case LevelConfig.ObjectiveType.Combo:
				case LevelConfig.ObjectiveType.MinRescues:
					states[ i ] = State.Fail;
					break;

				// If we are incomplete and it's one of these objectives, we pass this objective at the end
				case LevelConfig.ObjectiveType.MaxHits:
				case LevelConfig.ObjectiveType.RestrictWeapon:
					states[ i ] = State.Success;
					break;

				// Other types left Normal keep the default value, which is Normal.
				default:
					break;
				}
			}
			else
			{
				states[ i ] = m_counters[ i ].m_state;
			}
		}

		return states;
	}

	public void EndLevel(bool win)
	{
		var level_profile = ProfileManager.active_profile.GetOrAddLevel( game.Instance.m_current_level.m_id );

		// Fail any objectives not succeeded
		for (int i=0; i<m_counters.Length; i++)
		{
			// Resolves still-open objectives with the same table as GetEndOfLevelObjectiveStates;
			// a level not won fails the ones that would pass.
			if (m_counters[i].m_state == State.Normal)
			{
				switch (m_counters[i].m_objective.m_type)
				{
					// If we are incomplete and it's one of these objectives, we fail this objective at the end
					case LevelConfig.ObjectiveType.Score:
					case LevelConfig.ObjectiveType.SimultaneousKills:
					case LevelConfig.ObjectiveType.TotalKills:
					case LevelConfig.ObjectiveType.Combo:
					case LevelConfig.ObjectiveType.MinRescues:
						m_counters[i].m_state = State.Fail;
						break;

					// If we are incomplete and it's one of these objectives, we pass this objective at the end
					case LevelConfig.ObjectiveType.MaxHits:
					case LevelConfig.ObjectiveType.RestrictWeapon:
						m_counters[i].m_state = win ? State.Success : State.Fail;
						break;

					default:
						break;
				}
			}
			
			if (m_counters[i].m_state == State.Success)
			{
				// We've just completed this objective
				if (!m_counters[i].m_previously_completed)
				{
					m_stars_awarded += m_counters[ i ].m_objective.m_reward;
				}

				// We've completed the level with this objective at some point
				level_profile.SetObjectiveComplete( i, true );
			}
		}

		// Save any progress
		ProfileManager.Save();
	}
	
	public void RecordKill(ComboManager.EnemyDeath death)
	{
		for (int i=0; i<m_counters.Length; i++)
		{
			var objective = m_counters[i].m_objective;
			switch (objective.m_type)
			{
				case LevelConfig.ObjectiveType.TotalKills:
					// Does the weapon match the filter?
					if (objective.m_weapon_filter != WeaponType.Invalid &&
						objective.m_weapon_filter != death.m_weapon)
					{
						break;
					}
					
					// Does the enemy match the filter
					if (objective.m_enemy_filter != null &&
						objective.m_enemy_filter != death.m_enemy)
					{
						break;
					}
					
					m_counters[i].m_counter++;
					// Success is final: later kills never move it back, and Fail states are not
					// checked here.
					if (m_counters[i].m_counter >= objective.m_count)
					{
						m_counters[i].m_state = State.Success;	// We've completed the objective for this level
					}
					break;
			}
		}
	}

	public void RecordCollection(enemy e)
	{
		for (int i = 0; i < m_counters.Length; i++)
		{
			var objective = m_counters[ i ].m_objective;
			switch (objective.m_type)
			{
				case LevelConfig.ObjectiveType.MinRescues:
					// Does the enemy match the filter
					if (e.settings.type != "PUHuman")
					{
						break;
					}

					m_counters[ i ].m_counter++;
					if (m_counters[ i ].m_counter >= objective.m_count)
					{
						m_counters[ i ].m_state = State.Success;    // We've completed the objective for this level
					}
					break;
			}
		}
	}

	public void RecordHit(enemy e)
	{
		for (int i = 0; i < m_counters.Length; i++)
		{
			var objective = m_counters[ i ].m_objective;
			switch (objective.m_type)
			{
				case LevelConfig.ObjectiveType.MaxHits:
					// Does the enemy match the filter
					if (objective.m_enemy_filter != null &&
						objective.m_enemy_filter != e.settings)
					{
						break;
					}

					m_counters[ i ].m_counter++;
					// Reaching m_count hits fails the objective, so m_count is the first
					// disallowed hit; e.g. m_count 3 allows 2 hits.
					if (m_counters[ i ].m_counter >= objective.m_count)
					{
						m_counters[ i ].m_state = State.Fail;    // We've failed the objective for this level
					}
					break;
			}
		}
	}

	public void RecordCombo(float combo, List<ComboManager.EnemyDeath> deaths)
	{
		for (int i=0; i<m_counters.Length; i++)
		{
			var objective = m_counters[i].m_objective;
			switch (objective.m_type)
			{
				case LevelConfig.ObjectiveType.SimultaneousKills:
					{
						// Can't possibly meet this objective...
						if (deaths.Count < objective.m_count)
						{
							break;
						}

						// Does the weapon match the filter?
						if (objective.m_weapon_filter != WeaponType.Invalid)
						{
							int weapon_filter_count = 0;
							for (int j = 0; j < deaths.Count; j++)
							{
								if (deaths[ j ].m_weapon == objective.m_weapon_filter)
								{
									weapon_filter_count++;
								}
							}

							if (weapon_filter_count < objective.m_count)
							{
								break;
							}
						}

						// Does the enemy match the filter, killed by the filter's weapon if it has one
						if (objective.m_enemy_filter != null)
						{
							int enemy_filter_count = 0;
							for (int j=0; j<deaths.Count; j++)
							{
								if (deaths[j].m_enemy == objective.m_enemy_filter && (objective.m_weapon_filter == WeaponType.Invalid || deaths[j].m_weapon == objective.m_weapon_filter))
								{
									enemy_filter_count++;
								}
							}

							if (enemy_filter_count < objective.m_count)
							{
								break;
							}
						}

						// Record the count
						if (deaths.Count > m_counters[ i ].m_counter)
						{
							m_counters[ i ].m_counter = deaths.Count;
						}

						m_counters[i].m_state = State.Success;	// We've completed the objective for this level
					}
					break;

				case LevelConfig.ObjectiveType.Combo:
					{
						// Can't possibly meet this objective...
						if (combo < objective.m_count)
						{
							break;
						}

						// Does the weapon match the filter?
						if (objective.m_weapon_filter != WeaponType.Invalid)
						{
							// No deaths with the filter matched
							int weapon_filter_count = 0;
							for (int j=0; j<deaths.Count; j++)
							{
								if (deaths[j].m_weapon == objective.m_weapon_filter)
								{
									weapon_filter_count++;
								}
							}
							if (weapon_filter_count == 0)
							{
								break;
							}
						}

						// Record the count
						int rounded = Mathf.RoundToInt( combo );
						if (rounded > m_counters[ i ].m_counter)
						{
							m_counters[ i ].m_counter = rounded;
						}

						m_counters[ i ].m_state = State.Success;   // We've completed the objective for this level
					}
					break;
			}
		}
	}

	public void RecordPointsAwarded(long num_points)
	{
		for (int i=0; i<m_counters.Length; i++)
		{
			var objective = m_counters[i].m_objective;
			switch (objective.m_type)
			{
				case LevelConfig.ObjectiveType.Score:
					// Counter mirrors the level total, not num_points; the int cast wraps if
					// level_score exceeds int range.
					m_counters[i].m_counter = (int)game.Instance.level_score;
					if (m_counters[i].m_counter >= m_counters[i].m_objective.m_count)
					{
						m_counters[i].m_state = State.Success;	// We can't fail this objective now
					}
					break;
			}
		}
	}
	
	public void RecordWeaponUse(WeaponType weapon)
	{
		for (int i=0; i<m_counters.Length; i++)
		{
			var objective = m_counters[i].m_objective;
			switch (objective.m_type)
			{
				case LevelConfig.ObjectiveType.RestrictWeapon:
					// Any use of another weapon fails the objective for the rest of the level.
					if (weapon != objective.m_weapon_filter)
					{
						m_counters[i].m_state = State.Fail;	// We can't succeed this objective now
					}
					break;
			}
		}
	}
}
