/*
 * Asset listing solar systems, each as a name paired with a TechTree.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SolarSystemConfig : ScriptableObject
{
	[System.Serializable]
	public class Entry
	{
		public string		m_name;
		public TechTree		m_tree;
	}

	public List<Entry> m_solar_systems;
}
