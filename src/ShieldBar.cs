/*
 * Draws the shield as a fan of arc segments. Update rebuilds the blocks whenever the child count
 * differs from m_num_blocks plus the hidden template. It lays the blocks out centred on angle
 * zero, colours as many as the shield fraction needs, and pulses their alpha after the shield
 * drops. It runs in the editor too, where old blocks are destroyed instead of returned to the
 * pool.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ShieldBar : MonoBehaviour {

	public int m_num_blocks = 9;
	public float m_block_angle_size;
	public float m_block_interval_size;
	
	public Color m_full_colour;
	public Color m_empty_colour;	
	public float m_normal_alpha;
	public float m_pulse_alpha;
	public float m_pulse_length;
	
	
	
	/// <summary>
	/// The inactive child named Block, used as the template; it is the extra child counted by
	/// Update's rebuild check.
	/// </summary>
	GameObject m_base_block;
	
	int m_value;
	
	float m_last_change;
	float m_last_shield;
	
	void Start ()
	{	
		m_base_block = transform.Find("Block").gameObject;
		
		m_value = 0;
		
		m_last_change = Time.time;
		
		m_base_block.SetActive(false);
	}
	
	void Update ()
	{
		if( transform.childCount != m_num_blocks+1 )
		{
			ArcSegmentBox [] blocks = GetComponentsInChildren<ArcSegmentBox>(false);
			
			for(int i=0; i<blocks.Length; ++i)
			{
				if(Application.isPlaying)
				{
					Pools.Free(blocks[i].gameObject);
				}
				else
				{
					DestroyImmediate(blocks[i].gameObject);
				}
			}
			
			for(int i=0; i<m_num_blocks; ++i )
			{
				GameObject new_block = Pools.Alloc(m_base_block, Pools.AllocFlags.ACTIVATE);
				new_block.SetActive(true);
				new_block.transform.SetParent(transform, true );
				
				new_block.transform.position = m_base_block.transform.position;
				new_block.transform.localScale = m_base_block.transform.localScale;
			}
		}
		
		ArcSegmentBox [] block_array = GetComponentsInChildren<ArcSegmentBox>(false);
		
		// With 9 blocks of 10 and a gap of 2, the total is 106 and the start is -53.
		float total_angle = m_block_angle_size * block_array.Length + m_block_interval_size * (block_array.Length-1);
		float current_position = - total_angle * 0.5f;
		for(int i=0; i<block_array.Length; ++i)
		{
			ArcSegmentBox box = block_array[i].GetComponent<ArcSegmentBox>();
			box.m_min_angle = current_position;
			
			current_position += m_block_angle_size;
			
			box.m_max_angle = current_position;
			
			current_position += m_block_interval_size;
		}
		
		if(gun.instance != null)
		{
			// Rounding up keeps any remaining shield visible. For example, 10 of 100 with 9 blocks
			// gives 0.9, which shows 1 block.
			m_value = Mathf.CeilToInt( gun.instance.shield / gun.instance.max_shield * m_num_blocks);
		}
		else
		{
			// With no gun, every block shows full.
			m_value = block_array.Length;
		}
		
		if( gun.instance != null && m_last_shield != gun.instance.shield )
		{
			// Only a drop restarts the pulse; a rise just records the new value.
			if(gun.instance.shield < m_last_shield)
			{
				m_last_change = Time.time;
			}
			m_last_shield = gun.instance.shield;			
		}
		
		float normalised_t = Mathf.Clamp01((Time.time - m_last_change)/m_pulse_length);
		// The alpha eases from m_pulse_alpha back to m_normal_alpha over m_pulse_length seconds
		// after the last drop.
		float new_alpha = Mathf.Lerp(m_pulse_alpha, m_normal_alpha, normalised_t );
		
		Color full = m_full_colour;
		full.a = new_alpha;
		
		Color empty = m_empty_colour;
		empty.a = new_alpha	;
		
		for(int i=0; i<m_value; ++i )
		{
			block_array[i].GetComponent<ArcSegmentBox>().color = full;
		}
		
		// Indices from m_value up to m_num_blocks take the empty colour, so block_array is
		// expected to hold m_num_blocks entries.
		for(int i=m_value; i<m_num_blocks; ++i )
		{
			block_array[i].GetComponent<ArcSegmentBox>().color = empty;		
		}
	}
}
