/*
 * Shows one level on the map menu and refreshes its look every frame, including in the editor. Its
 * size comes from a base size scaled by boss and selection state, and its border colour from its
 * lock state. It also shows a fill for completed objectives, a star requirement panel and, while
 * selected, a level number taken from the level title. Clicks on an unlocked node go to the parent
 * UI2MapMenu; other states play a negative sound.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Text.RegularExpressions;

[ExecuteInEditMode]
public class UIMapMenuLevelNode : MonoBehaviour 
{
	// Constants
	public enum EState
	{
		Locked,
		Unlocked,
		Invalid,
	}

	// InInspector
	public TechTreeNode 	m_level_node;
	public Image            m_fill_image;
	public Graphic			m_normal_border_image;
	public Graphic			m_boss_border_image;
	public GameObject       m_required_star_panel;
	public GameObject		m_level_number_panel;
	public GameObject		m_click_area;
	public UI2Box			m_level_number_box;
	public UI2Box			m_required_star_box;
	public bool				m_read_from_game;			// Whether to get the data from the game
	public Color            m_locked_colour;
	public Color            m_unlocked_colour;

	public float			m_colour_fade_speed				= 4.0f;
	public float			m_normal_scale					= 1.5f;
	public float			m_normal_selected_scale			= 2.0f;
	public float			m_boss_scale					= 2.0f;
	public float			m_boss_selected_scale			= 3.0f;
	public Vector2			m_click_area_scale				= new Vector2(3.5f, 7.0f);

	// Fields
	public bool				m_is_selected;
	public bool             m_is_boss;
	public EState           m_state;
	public int              m_required_star_count;
	public int              m_current_star_count;
	public int				m_num_objectives_complete;
	public Vector2          m_initial_size;

	// Methods
	void
	Start()
	{
		if (m_click_area != null)
		{
			// The click area is sized once from m_initial_size, so later changes to that size or
			// scale do not resize it. With the default scale (3.5, 7), a 20×20 base gives 70×140.
			Vector2 size = new Vector2(m_initial_size.x * m_click_area_scale.x, m_initial_size.y * m_click_area_scale.y);
			(m_click_area.transform as RectTransform).sizeDelta = size;
		}
	}

	void
	Update()
	{
		Vector2 size = m_initial_size;
		if (m_is_boss)
		{
			// Boss nodes show both borders and use the larger scales, so a 20-unit base becomes 60
			// when selected; normal nodes hide the boss border.
			size = m_initial_size * (m_is_selected ? m_boss_selected_scale : m_boss_scale);
			m_normal_border_image.gameObject.SetActive(true);
			m_boss_border_image.gameObject.SetActive(true);
		}
		else
		{
			size = m_initial_size * (m_is_selected ? m_normal_selected_scale : m_normal_scale);
			m_boss_border_image.gameObject.SetActive(false);
			m_normal_border_image.gameObject.SetActive(true);
		}

		// Only Locked uses the locked colour; Unlocked and Invalid both get the unlocked colour.
		m_boss_border_image.color = ((m_state == EState.Locked) ? m_locked_colour : m_unlocked_colour);
		m_normal_border_image.color = ((m_state == EState.Locked) ? m_locked_colour : m_unlocked_colour);

		(this.transform as RectTransform).sizeDelta = size;

		// The fill treats three objectives as complete, so 2 done fills two thirds.
		m_fill_image.fillAmount = (float)(m_num_objectives_complete) / 3.0f;

		if (m_required_star_count > 0)
		{
			m_required_star_panel.SetActive(true);
			m_required_star_box.m_text = string.Format("{0} / {1}", m_current_star_count, m_required_star_count);
			// The hexagon toggle turns on once the current stars reach the requirement, as in 5 /
			// 5.
			m_required_star_panel.GetComponentInChildren<UI2HexagonToggle>().m_state = (m_current_star_count >= m_required_star_count);
		}
		else
		{
			m_required_star_panel.SetActive(false);
		}

		// Fill in text if its a level with better text
		if (m_is_selected && m_level_node != null && m_level_node.m_data != null)
		{ 
			// The node's data is cast to LevelConfig. The pattern takes the first
			// digits-dot-digits run, so a title containing "2.3" shows 2.3. Without a match the
			// box keeps its previous text, but the panel is still shown.
			Match match = Regex.Match( ((LevelConfig)m_level_node.m_data).m_title, @"(\d*\.\d*)" );
			if( match.Success )
			{
				m_level_number_box.m_text = match.Groups[ 0 ].Value;
			}
			m_level_number_panel.SetActive(true);
		}
		else
		{
			m_level_number_panel.SetActive(false);
		}
	}

	public void
	OnClick()
	{
		if (m_state == EState.Unlocked)
		{
			this.GetComponentInParent<UI2MapMenu>().OnLevelNodeClicked(this);
		}
		else
		{
			SFX.Play(ESound.UI_MENU_SMALL_NEGATIVE, 0.0f);
		}
	}
}
