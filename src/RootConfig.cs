/*
 * Top-level asset linking the game config with the map and tech trees.
 */
using UnityEngine;

public class RootConfig : ScriptableObject
{
	public GameConfig		m_game_config = null;
	public TechTree		m_map_tree = null;
    public TechTree        m_tech_tree = null;
}
