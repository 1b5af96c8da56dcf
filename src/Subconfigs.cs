/*
 * Two serializable settings groups embedded in other configs: recharge timing and area damage.
 * GetPause returns pause on Normal difficulty and pause_on_hard for every other difficulty.
 */
using System;

[System.Serializable]
public class RechargeConfig
{
    public float pause = 0;
    public float pause_on_hard = 0;
    public float rate = 0;

    public float GetPause()
    {
        return GameSettings.GetGameDifficulty() == GameSettings.Difficulty.Normal ? pause : pause_on_hard;
    }
}

[System.Serializable]
public class AOEDamageConfig
{
    public float inner_radius = 0;
    public float inner_damage = 0;
    public float outer_radius = 0;
    public float outer_damage = 0;
    public float time = 0;
	public float hit_damage = 1.0f;
}
