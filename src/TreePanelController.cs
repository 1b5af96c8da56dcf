/*
 * Lays out a tech tree as UI: it sizes a scrolling viewport to fit every node's editor rectangle,
 * places one pooled node object per tree node, and builds the connecting lines for two UILines
 * graphics. Update rebuilds all of this only when the node count or the tree's m_next_id changes.
 * Each TreePanelNode positions itself from m_node_offset, which the rebuild sets before the nodes
 * refresh. The selected node is kept by id, a root node is chosen when nothing is selected, and
 * the scroll view is centred on the selected node after each rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TreePanelController : MonoBehaviour {

	public Transform			m_node_viewport;
	public TechTree				m_tech_tree;
	public GameObject			m_node_prefab;
	public UILines				m_lines;
	public UILines				m_lines2;
	public bool					m_circular_joints;
	[System.NonSerialized]
	public int					m_tree_version = 0;
	public Vector2				m_node_offset;
	public GameObject[]			m_nodes;

	public int					m_selected_node_id;
	 
	/// <summary>
	/// Selection is stored only as an id and resolved through the tech tree on every read.
	/// </summary>
	public TechTreeNode m_selected_node { get { return m_tech_tree.NodeIdToNode(m_selected_node_id); } set { int id = m_tech_tree.NodeToNodeId(value); ChangeSelectedNodeId(id); } }
	

	public float m_horizontal_position {
		get {
			return Utils.FindParentWithComponent<ScrollRect>(m_node_viewport).horizontalNormalizedPosition;
		}
	}

	public float m_viewport_ratio {
		get {
			// r = W / (W - V), where W is the content width and V is the visible parent width; for
			// W = 2000 and V = 500, r = 1.333.
			return 1.0f / (1.0f - m_node_viewport.parent.GetComponent<RectTransform>().rect.width / m_node_viewport.GetComponent<RectTransform>().rect.width);
		}
	}

	public float m_selected_node_internal_normalized_pos {
		get {
			if (m_selected_node != null)
			{
				for (int i = 0; i < m_nodes.Length; ++i)
				{
					TreePanelNode node = m_nodes[i].GetComponent<TreePanelNode>();
					
					if (node.m_node == m_selected_node)
					{
						RectTransform tf = m_nodes[i].GetComponent<RectTransform>();
						// Node x as a fraction of the content width; this relies on the rebuild's
						// left padding, which puts x = 0 at the content's left edge.
						return tf.anchoredPosition.x / m_node_viewport.GetComponent<RectTransform>().rect.width;
					}
				}
			}
			return 0.0f;
		}
	}

	public Vector2 m_left_norm_range {
		get {
			return new Vector2(1.0f - m_viewport_ratio, 0.0f);
		}
	}

	public Vector2 m_right_norm_range {
		get {
			return new Vector2(1.0f, m_viewport_ratio);
		}
	}

	public Vector2 m_selected_node_norm_range {
		get {
			float p = m_selected_node_internal_normalized_pos;
			// The left range's midpoint is (1 - r) / 2, and lerping by p shifts it by p * r, so
			// the midpoint works out to (pW - V/2) / (W - V), the scroll position that centres the
			// node. With W = 2000, V = 500 and a node at x = 1000, the range is (0.333, 0.667) and
			// its midpoint is 0.5.
			return Vector2.Lerp(m_left_norm_range, m_right_norm_range, p);
		}
	}
	 
	private void ChangeSelectedNodeId(int new_id)
	{
		if (new_id != m_selected_node_id)
		{
			m_selected_node_id = new_id;
		}		

	}

	public float m_start_velocity = 200f;

	// Use this for initialization
	void Start () {

		EnsureNodeSelected();
	}

	private void EnsureNodeSelected()
	{
		if (m_selected_node == null)
		{
			for (int i = 0; i < m_tech_tree.m_nodes.Count; ++i)
			{
				// The first node with no inputs is chosen; if every node has an input, the
				// selection stays null.
				if (m_tech_tree.m_nodes[i].m_inputs.Count == 0)
				{
					m_selected_node = m_tech_tree.m_nodes[i];
					break;
				}
			}
		}
	}
	// Update is called once per frame
	void Update () {

		// find a usable node start
		EnsureNodeSelected();

		// A changed node count or a changed m_next_id triggers the rebuild; otherwise the existing
		// nodes and lines are left as they are.
		if (m_tech_tree.m_nodes.Count != m_nodes.Length || m_tree_version != m_tech_tree.m_next_id) {

			Debug.Log ("Update UI rebuilding nodes");
			m_tree_version = m_tech_tree.m_next_id;


			// free old nodes
			if (Application.isPlaying)
			{
				for (int i=0; i < m_nodes.Length;++i) {
					Pools.Free (m_nodes[i]);
				}						
			}
			else
			{
				for (int i=0; i < m_nodes.Length;++i) {
					DestroyImmediate(m_nodes[i]);
				}			
			}

			m_nodes = new GameObject[m_tech_tree.m_nodes.Count];

			// resize the size of the viewport to fit nodes
			Vector2 min = Vector2.one * float.MaxValue;
			// Starts the bounds inverted so that the first node's rectangle sets them; with no
			// nodes they stay inverted.
			Vector2 max = -min;

			for (int i=0; i < m_nodes.Length;++i) {
				min.x = Mathf.Min (min.x, m_tech_tree.m_nodes [i].m_editor_rect.min.x);
				min.y = Mathf.Min (min.y, m_tech_tree.m_nodes [i].m_editor_rect.min.y);
				max.x = Mathf.Max (max.x, m_tech_tree.m_nodes [i].m_editor_rect.max.x);
				max.y = Mathf.Max (max.y, m_tech_tree.m_nodes [i].m_editor_rect.max.y);
			}

			Vector2 node_pad = new Vector2 (150, 75);

			m_node_viewport.GetComponent<RectTransform> ().sizeDelta = (max - min + node_pad * 2);
			// Pads the bounds by 150 on each side and 75 above and below. Example: rectangles with
			// x spanning 100 to 900 give a width of 1100, and a node centred at x = 150 lands at
			// anchored x = -100 + 150 + 150 = 200. The y offset is max.y + 75 because
			// TreePanelNode negates y.
			m_node_offset = new Vector2(-min.x + node_pad.x, max.y + node_pad.y);

			Dictionary<int, RectTransform> final_node_map = new Dictionary<int, RectTransform>();
			for (int i=0; i < m_nodes.Length;++i) {

				m_nodes[i] = Pools.Alloc(m_node_prefab, Pools.AllocFlags.ACTIVATE);
				m_nodes[i].transform.SetParent(m_node_viewport);

				m_nodes[i].GetComponent<TreePanelNode>().m_node_id = m_tech_tree.m_nodes[i].m_id;
				m_nodes[i].GetComponent<TreePanelNode>().RefreshNode();

				// Dictionary.Add throws if two tree nodes share an id.
				final_node_map.Add(m_tech_tree.m_nodes[i].m_id, m_nodes[i].GetComponent<RectTransform>());
			}				

			// Runs after the viewport is resized and the nodes are placed, because it reads their
			// anchoredPosition and the new width.
			ScrollToSelectedNode();

			// update the lines
			List<UILines.Line> lines = new List<UILines.Line>();
			for (int i=0; i < m_tech_tree.m_nodes.Count;++i) {
				for (int j = 0; j < m_tech_tree.m_nodes[i].m_outputs.Count; ++j)
				{
					int from = m_tech_tree.m_nodes[i].m_id;
					int to = m_tech_tree.m_nodes[i].m_outputs[j].m_id;


					UILines.Line line = new UILines.Line();

					line.m_start_rect = final_node_map[from];
					// Every output must also be a node in m_tech_tree.m_nodes, or this lookup
					// throws.
					line.m_end_rect = final_node_map[to];


					if (m_circular_joints)
					{
						Vector2 p0 = m_lines.GetRectPivot(Vector2.zero, line.m_start_rect);
						Vector2 p1 = m_lines.GetRectPivot(Vector2.zero, line.m_end_rect);

						// With pivot zero, both points are the rectangles' bottom-left corners,
						// and v is the unit direction between them.
						Vector2 v = (p1 - p0).normalized;

						// Maps the direction onto the start rectangle's edge: v = (1, 0) gives (1,
						// 0.5), the right-hand middle, and v = (0, 1) gives (0.5, 1), the top
						// middle. The end uses the opposite side.
						line.m_start_pivot = (Vector2.one + v) * 0.5f;
						line.m_start_vel = v * m_start_velocity;

						line.m_end_pivot = (Vector2.one - v) * 0.5f;
						line.m_end_vel = v * m_start_velocity;
					}
					else
					{

						line.m_start_pivot = new Vector2(1.0f, 0.5f);
						line.m_start_vel = new Vector2(m_start_velocity, 0.0f);
						line.m_end_pivot = new Vector2(0.0f, 0.5f);
						line.m_end_vel = new Vector2(m_start_velocity, 0.0f);
					}


					lines.Add (line);
				}
			}

			m_lines.lines = lines.ToArray ();
			// ToArray gives each graphic its own array, but both arrays hold the same Line
			// objects.
			m_lines2.lines = lines.ToArray ();
		}

	}
	
	private void ScrollToSelectedNode()
	{
		if (m_selected_node != null)
		{
			Vector2 range = m_selected_node_norm_range;
			
			// Takes the midpoint of the centring range and clamps it to 0.25–0.75, so nodes near
			// either end do not scroll the view fully to that edge.
			Utils.FindParentWithComponent<ScrollRect>(m_node_viewport).horizontalNormalizedPosition = Mathf.Clamp((range.x + range.y) * 0.5f, 0.25f, 0.75f);
		}
	}
}
