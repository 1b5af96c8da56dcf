/*
 * Fills a goal panel from m_goals: one hexagon per goal, all goals as lines in one text box, a
 * localized goal-number heading and an optional pass/fail label. Refresh runs on enable, also in
 * edit mode, and pushes the new text into each box through RefreshVisuals.
 */
using UnityEngine;
using System.Text;

[ExecuteInEditMode]
public class UI2GoalPanel : MonoBehaviour
{
	public UI2GridPopulator m_hexagon_grid;
	public UI2Box m_goal_box;
	public UI2Box m_goal_number_box;
	public UI2Box m_pass_fail_box;
	private string goal_number_text;

	public int m_goal_number;
	public string[] m_goals;
	public bool[] m_ticked_goals;
	public bool m_passed = false;

	// Use this for initialization
	void OnEnable ()
	{
		Refresh();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void Refresh()
	{
		if(m_goal_box == null) return;

		// The hexagon grid is rebuilt only when the count differs, so existing hexagons are
		// reused.
		if(m_hexagon_grid.m_num_entries != m_goals.Length)
		{
			m_hexagon_grid.Repopulate(m_goals.Length);
		}

		StringBuilder sb = new StringBuilder();
		for(int i=0; i<m_goals.Length; ++i)
		{
			sb.AppendLine(m_goals[i]);
			// Hexagons past the end of a shorter m_ticked_goals keep their current state.
			if(m_ticked_goals != null && m_ticked_goals.Length > i)
			{
				m_hexagon_grid.m_objects[i].GetComponent<UI2HexagonToggle>().m_state = m_ticked_goals[i];
			}
		}

		m_goal_box.m_text = sb.ToString();
		m_goal_box.RefreshVisuals();
	

		string my_txt = string.Empty;
		// Falls back to the term key itself; the result is used as a format string with the goal
		// number as {0}.
		if(!I2.Loc.LocalizationManager.TryGetTermTranslation("UI_GOAL_NUMX", out my_txt))
			my_txt = "UI_GOAL_NUMX";
		m_goal_number_box.m_text = string.Format(my_txt, m_goal_number);
		m_goal_number_box.RefreshVisuals();

		if(m_pass_fail_box != null)
		{
			string res, term = m_passed ? "UI_PASS" : "UI_FAIL";
			if(!I2.Loc.LocalizationManager.TryGetTermTranslation(term, out res))
				res = term;
			m_pass_fail_box.m_text = res.ToUpper();

			// Palette index 2 colours a pass and index 3 a fail.
			m_pass_fail_box.m_text_colour_index = m_passed ? 2 : 3;
			m_pass_fail_box.RefreshVisuals();
		}
	}
}
