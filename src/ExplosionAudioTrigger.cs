/*
 * Plays an explosion sound each time the object is enabled. The sound is chosen by offsetting the
 * parsed ESound value by the strength, and a tail sound is added with probability
 * m_tail_probability.
 */
using UnityEngine;

public class ExplosionAudioTrigger : MonoBehaviour
{
	public string m_lvl1_blast_id = string.Empty;//lvl1_blast
	public string m_lvl1_tail_id = string.Empty;//lvl1_tail
	public float m_tail_probability = 0.2f;

	public int m_strength = 1;

	public void OnEnable()
	{
		ESound blast = Utils.StringToEnum<ESound>( m_lvl1_blast_id, ESound.INVALID );
		ESound tail = Utils.StringToEnum<ESound>( m_lvl1_tail_id, ESound.INVALID );
		// Strength 1 plays the named sound itself; strength 3 plays the enum value two entries
		// after it.
		SFX.Play( blast+m_strength-1, transform.position.x * SoundEffectConfig.s_pan_width_multipler );
		if ( Random.Range( 0f, 1f ) <= m_tail_probability )
		{
			SFX.Play( tail+m_strength-1, transform.position.x * SoundEffectConfig.s_pan_width_multipler );
		}
	}

	/// <summary>
	/// Lets spawners set the strength on any object; objects without this component are left alone.
	/// </summary>
	public static void SetStrength( GameObject obj, int strength )
	{
		ExplosionAudioTrigger trigger	= obj.GetComponent<ExplosionAudioTrigger>();
		if ( trigger != null )
		{
			trigger.m_strength = strength;
		}
	}
}
