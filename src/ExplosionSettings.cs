/*
 * Holds an explosion's tunable values as a ScriptableObject asset: velocity inheritance, scale
 * multiplier, lifetime, glow range, glow curves and two particle setting groups.
 * ParticleSettings.Apply scales a particle system's start lifetime, speed, size and burst counts
 * by the effect scale raised to a separate feed-in exponent for each quantity.
 */
using UnityEngine;

public class ExplosionSettings : ScriptableObject
{ 
    // velocity of explosion is inherited by us
    public float m_velocity_inheritance = 0.0f;
    
    public float m_scale_multiplier = 1.0f;
	
	// how long we live for
	public float m_lifetime = 5.0f;

	// glow settings
	public float m_glow_min_rad = 1.0f;
	public float m_glow_max_rad = 10.0f;
	public float m_glow_length = 4.0f;
	public Color m_glow_colour = Color.white;
	/// <summary>
	/// Both curves are evaluated at the glow time fraction 0..1. By default the radius rises from 0
	/// to 1 and the alpha falls from 1 to 0.
	/// </summary>
	public AnimationCurve m_glow_radius_curve = AnimationCurve.Linear(0.0f,0.0f,1.0f,1.0f);
	public AnimationCurve m_glow_alpha_curve = AnimationCurve.Linear(0.0f,1.0f,1.0f,0.0f);
	public float m_glow_length_feedin = 1.0f;
	public float m_glow_radius_feedin = 1.0f;
	
	[System.Serializable]
	public class ParticleSettings
	{
		public float max_lifetime;
		public float max_speed;
		public float max_size;
		public float min_count;
		public float max_count;
		public float lifetime_feedin;
		public float speed_feedin;
		public float size_feedin;
		public float count_feedin;
		
		float CalcFeedin( float scl, float feedin )
		{
			return Mathf.Pow( scl, feedin );
		}
			
		public void Apply( ParticleSystem ps, float scl )
		{	
            // Example: a scale of 2 with a feed-in of 1 doubles the maximum. A feed-in of 0 leaves
            // it unchanged, since any scale to the power 0 is 1.
            ps.startLifetime = max_lifetime * Mathf.Pow(scl, lifetime_feedin)  ;
            ps.startSpeed = max_speed * Mathf.Pow(scl, speed_feedin);
            ps.startSize = max_size * Mathf.Pow(scl, size_feedin);
           

            // Burst counts are rewritten only when the system has exactly one burst. The cast to
            // short drops the fraction, so 10 × 1.37 becomes 13.
            if (ps.emission.burstCount == 1) 
            {
                ParticleSystem.Burst[] burst = new ParticleSystem.Burst[1];
                ps.emission.GetBursts(burst);
                burst[0].minCount =  (short) (min_count * Mathf.Pow(scl, count_feedin));
                burst[0].maxCount = (short) (max_count * Mathf.Pow(scl, count_feedin));

                ps.emission.SetBursts(burst);
            }
        }
	}
	
	// edge explosion particle settings
	public ParticleSettings m_edge_particle_settings = new ParticleSettings();
	
	// glow explosion particle settings
	public ParticleSettings m_glow_particle_settings = new ParticleSettings();
}
