/*
 * Enemy hit-pulse tuning; CreateTempCopy returns a cloned instance for runtime changes.
 */
using UnityEngine;

public class VisualsConfig : ScriptableObject
{
    public float               m_enemy_hit_pulse_amount = 1.25f;
    public float               m_enemy_hit_pulse_length = 0.1f;

	public VisualsConfig CreateTempCopy()
	{
		return Instantiate(this);
	}

}
