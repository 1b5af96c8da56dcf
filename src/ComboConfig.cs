/*
 * Combo tuning asset whose levels list pairs an enemy count with a multiplier; CreateTempCopy
 * gives an editable runtime clone.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The attribute lets Unity store ComboLevel entries inside the levels list.
/// </summary>
[System.Serializable]
public class ComboLevel
{
    public int enemy_count;
    public float multiplier;
}

public class ComboConfig : ScriptableObject
{
    public float radius;
    public float merge_time;
    public float merge_start_velocity;
    public float merge_end_velocity;
    public float display_time;
    public List<ComboLevel> levels;

    public ComboConfig CreateTempCopy()
    {
        return Object.Instantiate(this);
    }
}
