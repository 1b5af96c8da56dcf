/*
 * Drives the upgrades screen. Start fills a grid with one button per upgrade tree, and choosing an
 * index highlights that button and loads the matching tech tree into the panel populator. The two
 * callbacks fit the populator's register-node and transform-position events: they mark every
 * placed node unlocked, pick its size state and adjust its raw editor position.
 */
using UnityEngine;
using System.Linq;

public class UI2UpgradesMenu : MonoBehaviour 
{
	// InInspector
	public Vector2      m_scale                     = Vector2.one;                  // Panel scale
	public UpgradeListConfig	m_upgrade_list;
	public UI2GridPopulator m_button_grid;
	public int			m_idx;
	public UI2UpgradeButton[] m_buttons;
	public UI2TechTreePanelPopulator m_tech_tree_panel;

	// Methods
	public void
	ConfigureNodeCallback(UI2TechTreePanelPopulator.ObjectNode object_node)
	{
		// If it's in the tech tree then... it's unlocked! Yay
		object_node.m_unlocked = true;

		// If it's a node that wants to know its config, then fill it in
		UI2UpgradeNode node = object_node.m_object.GetComponent<UI2UpgradeNode>();
		if (node != null)
		{
			// Nodes with at least one input start big and collapsible; root nodes with no inputs
			// stay small.
			node.m_state = (object_node.m_node.m_inputs.Count) > 0 ? UI2UpgradeNode.EState.BIG_COLLAPSED : UI2UpgradeNode.EState.SMALL_COLLAPSED;
			node.m_node = object_node.m_node;
			node.m_menu = this;
		}
	}

	public void
	TransformPositionCallback(UI2TechTreePanelPopulator.TransformPositionEventArg arg)
	{
		// The position is scaled, passed through Utils.RoundToNearest with 50, and shifted 150
		// along x. The populator then applies its own scale and origin to the result.
		arg.m_position.x = Utils.RoundToNearest(arg.m_position.x * m_scale.x, 50) + 150;
		arg.m_position.y = Utils.RoundToNearest(arg.m_position.y * m_scale.y, 50);
	}

	public void OnUpgradeButtonClicked(int idx)
	{
		m_idx = idx;
		RefreshSelectedIdx();
	}

	public void OnUpgradePurchaseButtonClicked(UI2UpgradeNode node)
	{

	}

	public void OnUpgradeEquipButtonClicked(UI2UpgradeNode node)
	{

	}

	void
	Start()
	{
		m_button_grid.Repopulate(m_upgrade_list.m_upgrade_trees.Count);
		m_buttons = m_button_grid.m_objects.Select(a => a.GetComponent<UI2UpgradeButton>()).ToArray();

		for(int i = 0; i < m_buttons.Length; ++i)
		{
			m_buttons[i].Init(this, i);
		}

		RefreshSelectedIdx();
	}

	void
	RefreshSelectedIdx()
	{
		for(int i = 0; i < m_buttons.Length; ++i)
		{
			// Each button compares the index Init gave it, which is its position in the grid.
			m_buttons[i].m_selected = (m_idx == m_buttons[i].m_idx);
		}

		// When the chosen entry has no tree, the panel keeps showing whatever tree it last loaded.
		if (m_upgrade_list.m_upgrade_trees[m_idx].m_tree != null)
		{
			m_tech_tree_panel.m_tech_tree = m_upgrade_list.m_upgrade_trees[m_idx].m_tree;
			m_tech_tree_panel.Repopulate();
		}
	}

	void
	Update()
	{

	}
}
