using UnityEngine;

[ExecuteInEditMode]
public class UI2UpgradeNode : MonoBehaviour 
{
	// Constants
	public enum EState
	{
		SMALL_COLLAPSED,
		BIG_COLLAPSED,
		BIG_EXPANDED,
	};

	// InInspector
	public EState m_state;						//State for purchasing/equipping upgrade

	public float m_small_width;					//Minimum width of the box
	public float m_big_width;					//Maximum width of the box
	public float m_collapsed_height;			//Height of the box when collapsed
	public float m_expanded_height;				//Max height of the box when expanded

	public GameObject m_expanded_panel;
	public GameObject m_collapsed_panel;
	public UI2UpgradesMenu m_menu;

	public TechTreeNode m_node;					// All data about a given upgrade (from the editor tree)
	public UI2Box m_title_box;
	public UI2Box m_description_box;
	public UI2Box m_purchase_button;			// Used (only) for its status as a hide/show
	public UI2Box m_equip_button;				// Used (only) for its status as a hide/show

	public float m_expand_speed = 1.0f;
	private float m_expand_t;

	// Methods
	void
	Start()
	{
		Refresh();
	}

	void
	Update()
	{
		Refresh();
	}

	/// <summary>
	/// Runs every frame, and in the editor too, so size and panels follow the inspector state live.
	/// </summary>
	void
	Refresh()
	{
		// m_expand_t moves toward 1 when expanded and toward 0 otherwise, at m_expand_speed per
		// second.
		m_expand_t = Utils.MoveTowards(m_expand_t, (m_state == EState.BIG_EXPANDED) ? 1 : 0, Time.deltaTime * m_expand_speed, 1.0f);
		
		RectTransform rt = this.transform as RectTransform;
		float w = 0;
		if (rt != null)
		{
			switch(m_state)
			{
			case EState.SMALL_COLLAPSED:	w = m_small_width;		break;
			case EState.BIG_COLLAPSED:		w = m_big_width;		break;
			case EState.BIG_EXPANDED:		w = m_big_width;		break;
			}
		}

		// rt is used here even when the null check above failed; the width stays 0 in that case.
		rt.sizeDelta = new Vector2(w, Mathf.SmoothStep(m_collapsed_height, m_expanded_height, m_expand_t));

		// The collapsed panel shows only once the collapse animation has fully finished.
		if (m_expand_t == 0.0f)
		{
			this.m_collapsed_panel.SetActive(true);
			this.m_expanded_panel.SetActive(false);
		}
		else
		{
			this.m_collapsed_panel.SetActive(false);
			this.m_expanded_panel.SetActive(true);
		}

		if (m_node != null)
		{
			if (m_title_box != null)
			{
				m_title_box.m_text = m_node.m_name;
			}
			if (m_description_box != null)
			{
				m_description_box.m_text = m_node.m_description;
			}
		}
	}

	/// <summary>
	/// Small nodes never expand; only the big states toggle.
	/// </summary>
	public void
	ToggleExpanded()
	{
		if (m_state == EState.BIG_COLLAPSED)
		{
			m_state = EState.BIG_EXPANDED;
		}
		else if (m_state == EState.BIG_EXPANDED)
		{
			m_state = EState.BIG_COLLAPSED;
		}
	}
}
