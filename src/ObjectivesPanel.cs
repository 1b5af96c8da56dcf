/*
 * Fills up to three ObjectiveInfo rows each frame from the current level's objectives. On the
 * level-start panel, objectives the active profile has already completed show as success. On the
 * completion panel, each row copies its tracker counter's state. Rows past the last objective are
 * hidden.
 */
using UnityEngine;

public class ObjectivesPanel : MonoBehaviour {

	/// <summary>
	/// Expected to hold three rows, since the loop at the end of Update deactivates indices up to
	/// 2.
	/// </summary>
	public ObjectiveInfo[] m_info_panels;
	public PanelType m_panel_type;
	
	public enum PanelType
	{
		LevelStarting,
		LevelCompletion,
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	string BuildObjectiveName(LevelConfig.Objective obj)
	{			
		return obj.BuildDescription();
	}
	
	// Update is called once per frame
	void Update ()
	{
		int i = 0;

		if( game.CurrentLevel != null && game.CurrentLevel.m_objectives != null )
		{
			var level = game.CurrentLevel;

			for(; i<level.m_objectives.Length; ++i )
			{
				m_info_panels[i].gameObject.SetActive(true);
				m_info_panels[i].m_num_stars = level.m_objectives[i].m_reward;
				m_info_panels[i].m_text = BuildObjectiveName(level.m_objectives[i]);
						
				if(m_panel_type == PanelType.LevelStarting)
				{	
					var profile_level_info = ProfileManager.active_profile.GetOrAddLevel(game.Instance.m_current_level.m_id);
					if( profile_level_info.IsObjectiveComplete(i) )
					{
						m_info_panels[i].m_state = ObjectiveTracker.State.Success;
						// Objectives finished on an earlier play show as success at quarter alpha.
						m_info_panels[i].m_alpha = 0.25f;
					}
					else
					{
						m_info_panels[i].m_state = ObjectiveTracker.State.Normal;
						m_info_panels[i].m_alpha = 1.0f;
					}
				}
				else
				{
					m_info_panels[i].m_state = game.ObjectiveTracker.counters[i].m_state ;

					m_info_panels[i].m_alpha = game.ObjectiveTracker.counters[i].m_previously_completed ?  0.25f : 1.0f;
				}
			}
		}
		
		// i carries over from the objective loop, so only rows after the last objective are
		// hidden; with no current level, all three are.
		for(; i<3; ++i)
		{
			m_info_panels[i].gameObject.SetActive(false);
		}
	}
}
