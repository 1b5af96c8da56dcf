/*
 * Asset listing upgrade trees, each with a name, a TechTree and an icon.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UpgradeListConfig : ScriptableObject
{
    [Serializable]
    public class Entry
    {
        public string		m_name;
        public TechTree		m_tree;
        public Sprite		m_icon;
    }

    public List<Entry> m_upgrade_trees;
}
