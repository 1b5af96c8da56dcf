/*
 * One tech tree node: id, text, icon, optional data asset and a list of property/value effects.
 * Links to other nodes are not serialized; the owning TechTree fills m_tree, m_inputs and
 * m_outputs on load. GetEffectValue returns the value of the first effect whose property matches,
 * or null when none does.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TechTreeNode
{
	[System.Serializable]
	public class Effect
	{
		public string m_property = "INVALID";
		public string m_value = "0";
	}
	
	public int					m_id = -1;
	public string				m_name = string.Empty;
    public string               m_description = string.Empty;
	public Sprite				m_icon;

	public ScriptableObject		m_data = null;
    public List<Effect>			m_effects = new List<Effect>();

	[System.NonSerialized]
	public TechTree				m_tree;
	[System.NonSerialized]
	public List<TechTreeNode>	m_inputs  = new List<TechTreeNode>();
	[System.NonSerialized]
	public List<TechTreeNode>	m_outputs = new List<TechTreeNode>();

	public Rect                 m_editor_rect = new Rect();

    public string GetEffectValue(string id)
    {
        for(int i=0; i < m_effects.Count; i++)
        {
            if(m_effects[i].m_property == id)
            {
                return m_effects[i].m_value;
            }
        }
        return null;
    }
}
