/*
 * Holds a directed graph of TechTreeNode objects keyed by integer ids. Links live in each node's
 * non-serialized m_inputs and m_outputs, so before Unity serializes, UpdateSerialisedLinks
 * flattens them into a sorted, duplicate-free list of id pairs, and after loading
 * OnAfterDeserialize rebuilds m_node_map and relinks nodes from that list. A dirty flag, set by
 * each link change and node removal, lets flattening skip work when nothing changed. Ids come from
 * m_next_id, which only counts up, so removed ids are not reused.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TechTree : ScriptableObject, ISerializationCallbackReceiver
{
	[System.Serializable]
	public class SerialisedLink
	{
		public int m_a = -1;
		public int m_b = -1;

		public SerialisedLink(){}
		public SerialisedLink(int a, int b)
		{
			m_a = a;
			m_b = b;
		}
	}

	public int							m_next_id = 1; //0 reserved for NULL
	public List<TechTreeNode>			m_nodes = new List<TechTreeNode>();
    public string[]                     m_properties = new string[0];

    [System.NonSerialized]
    public Dictionary<int,TechTreeNode>	m_node_map = new Dictionary<int, TechTreeNode>();

	[UnityEngine.SerializeField]
	List<SerialisedLink>				m_serialized_links;
	[System.NonSerialized]
	bool								m_serialised_links_dirty = true;

	public TechTreeNode NodeIdToNode(int id)
	{
		TechTreeNode node;
		if(m_node_map.TryGetValue(id, out node))
			return node;

		return null;
	}

	/// <summary>
	/// Returns -1 for null, whereas NodeIdToNode signals an unknown id with null.
	/// </summary>
	public int NodeToNodeId(TechTreeNode node)
	{
		if(node != null)
			return node.m_id;
		return -1; //NULL for INVALID
	}

	public TechTreeNode CreateNode()
	{
		TechTreeNode node = new TechTreeNode();
		node.m_tree = this;
		node.m_id = m_next_id++;
		m_nodes.Add(node);
		m_node_map.Add(node.m_id,node);

		return node;
	}

	/// <summary>
	/// The removed node's own input and output lists are left as they were; only its neighbours
	/// drop their references to it.
	/// </summary>
	public void DestroyNode(TechTreeNode node)
	{
		m_node_map.Remove(node.m_id);
		m_nodes.Remove(node);

		//unlink
		for(int i=0; i<node.m_inputs.Count; i++)
		{
			node.m_inputs[i].m_outputs.Remove(node);
		}
		for(int i=0; i<node.m_outputs.Count; i++)
		{
			node.m_outputs[i].m_inputs.Remove(node);
		}
		m_serialised_links_dirty = true;
	}

	public void OnBeforeSerialize()
	{
		UpdateSerialisedLinks();
	}

	public void OnAfterDeserialize()
	{
		m_node_map.Clear();
		foreach (TechTreeNode node in m_nodes)
		{
			node.m_tree = this;
			m_node_map.Add(node.m_id, node);

			// Effects still holding the default INVALID property are pointed at the first listed
			// property; with no properties they stay INVALID.
			if(m_properties.Length > 0)
			{
				for(int i=0; i < node.m_effects.Count; i++)
				{
					if(node.m_effects[i].m_property == "INVALID")
						node.m_effects[i].m_property = m_properties[0];
				}
			}
		}

		if(m_serialized_links != null)
		{
			foreach (SerialisedLink link in m_serialized_links)
			{
				// Each stored id must exist in m_nodes, or the dictionary indexer throws; repeated
				// pairs are ignored by LinkNodes.
				LinkNodes(m_node_map[link.m_a], m_node_map[link.m_b]);
			}
			m_serialised_links_dirty = false;
		}

		//need this to convert (first time) from serialised_links from version prior to the gui tools
		UpdateSerialisedLinks();
	}

	public void LinkNodes(TechTreeNode link_start, TechTreeNode link_end)
	{
		if(AreNodesLInked(link_start, link_end))
			return;

		link_start.m_outputs.Add(link_end);
		link_end.m_inputs.Add(link_start);
		m_serialised_links_dirty = true;
	}

	public void UnlinkNodes(TechTreeNode link_start, TechTreeNode link_end)
	{
		if(!AreNodesLInked(link_start, link_end))
			return;

		link_start.m_outputs.Remove(link_end);
		link_end.m_inputs.Remove(link_start);
		m_serialised_links_dirty = true;
	}

	/// <summary>
	/// Direction matters: only a start-to-end link counts.
	/// </summary>
	public bool AreNodesLInked(TechTreeNode link_start, TechTreeNode link_end)
	{
		return link_start.m_outputs.Contains(link_end);
	}

	public bool ValidateTree()
	{
		return true;
	}

	void UpdateSerialisedLinks()
	{
		if(m_serialised_links_dirty)
		{
			if(m_serialized_links == null)
				m_serialized_links =  new List<SerialisedLink>();
			m_serialized_links.Clear();

			foreach (TechTreeNode node in m_nodes)
			{
				foreach(TechTreeNode child in node.m_outputs)
				{
					m_serialized_links.Add(new SerialisedLink(node.m_id, child.m_id));
				}	
			}

			m_serialized_links.Sort(CompareSerialisedLinks);

			//scan for duplicates
			for(int i=1; i < m_serialized_links.Count; )
			{
				if(m_serialized_links[i].m_a == m_serialized_links[i-1].m_a
					&& m_serialized_links[i].m_b == m_serialized_links[i-1].m_b)
				{
					m_serialized_links.RemoveAt(i);
					continue;
				}
				i++;
			}

			Debug.Log(string.Format("Tech tree built {0} links for serializing", m_serialized_links.Count));
			m_serialised_links_dirty = false;
		}
	}
	
	static int CompareSerialisedLinks(SerialisedLink x, SerialisedLink y)
	{
		if(x.m_a < y.m_a)
			return -1;
		else if(x.m_a > y.m_a)
			return 1;

		if(x.m_b < y.m_b)
			return -1;
		else if(x.m_b > y.m_b)
			return 1;

		return 0;
	}
}
