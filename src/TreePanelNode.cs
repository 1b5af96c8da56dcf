/*
 * Positions one tree node's UI object inside the TreePanelController above it in the hierarchy, by
 * looking up its tech-tree node by id on every frame and placing it at the controller's offset
 * plus the node's editor-rectangle centre with y negated.
 */
using UnityEngine;

public class TreePanelNode : MonoBehaviour {

	public int					m_node_id;

	public TechTreeNode			m_node
	{
		get 
		{
			// The controller is found lazily, so a node used before Start still resolves; without
			// a controller parent, the getter returns null and the setter does nothing.
			if (m_ui == null)
				m_ui = Utils.FindParentWithComponent<TreePanelController>(transform);

			if (m_ui != null)
			{
				return m_ui.m_tech_tree.NodeIdToNode(m_node_id);
			}
			return null;
		}
		set 
		{ 
			if (m_ui == null)
				m_ui = Utils.FindParentWithComponent<TreePanelController>(transform);
			
			if (m_ui != null)
			{
				m_node_id = m_ui.m_tech_tree.NodeToNodeId(value); 
			}
		} 
	}

	public TreePanelController m_ui;

	// Use this for initialization
	void Start () {

		m_ui = Utils.FindParentWithComponent<TreePanelController>(transform);

		transform.GetComponent<RectTransform>().localScale = Vector3.one;
	}
	
	// Update is called once per frame
	void Update () {
		RefreshNode ();
	}

	public void RefreshNode()
	{
		// Looked up again here because RefreshNode is called just after SetParent, before Start
		// has run.
		m_ui = Utils.FindParentWithComponent<TreePanelController>(transform);
		// position it
		if (m_node != null)
		{
			RectTransform rt = this.GetComponent<RectTransform>();
			Vector2 xy = m_node.m_editor_rect.center;
			// y is flipped, so a larger editor y places the node lower in the panel.
			xy.y = -xy.y;
			rt.anchoredPosition = m_ui.m_node_offset + xy;

			if (!Application.isPlaying)
			{
				// Outside play mode, the scale is reset on every refresh.
				rt.localScale = Vector3.one;
			}
		}
	}
}
