/*
 * Draws health as a row of blocks cloned from a hidden "Block" template, and runs in the editor
 * too. In play, the block count is taken from the configured gun health. Children are rebuilt when
 * the count changes, and the blocks are laid out centred. The first ceil(health / max × count)
 * blocks get the full colour and the rest the empty colour. After any health drop, alpha pulses
 * from the pulse value back to normal over m_pulse_length.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class HealthBar : MonoBehaviour {
    public int m_num_blocks = 3;
    public float m_block_width;
    public float m_block_interval;
    public Color m_full_colour;
    public Color m_empty_colour;
    public float m_normal_alpha;
    public float m_pulse_alpha;
    public float m_pulse_length;

    GameObject m_base_block;
    int m_value;
    float m_last_health;
    float m_last_change;

	// Use this for initialization
	void Start () {
        m_base_block = transform.Find("Block").gameObject;
        m_base_block.SetActive(false);
	}

    // Update is called once per frame
    void Update () {

        if(Application.isPlaying) {
            m_num_blocks = (int)game.GameConfig.gun.health;
        }

        // The +1 accounts for the inactive template child.
        if(transform.childCount != m_num_blocks + 1) {
            // GetComponentsInChildren skips inactive objects here, so the hidden template is
            // neither freed nor destroyed.
            Image[] images = GetComponentsInChildren<Image>();

            for(int i=0; i<images.Length; i++) {
                if(Application.isPlaying) {
                    Pools.Free(images[i].gameObject);
                }else {
                    DestroyImmediate(images[i].gameObject);
                }
            }

            for(int i=0; i<m_num_blocks; i++) {
                GameObject instance = Pools.Alloc(m_base_block, Pools.AllocFlags.ACTIVATE);
                instance.SetActive(true);
                instance.transform.SetParent(transform, true);
                instance.transform.position = m_base_block.transform.position;
                instance.transform.localScale = m_base_block.transform.localScale;
            }
        }

        Image[] blocks = GetComponentsInChildren<Image>();

        // For example, 3 blocks 20 wide with a 5 gap make a width of 70, with block centres at
        // -25, 0 and 25.
        float width = (m_block_width * blocks.Length) + (m_block_interval * (blocks.Length - 1));
        float pos = -width * 0.5f;
        for(int i=0; i<blocks.Length; i++) {
            var block = blocks[i];
            block.rectTransform.anchoredPosition = new Vector2(pos + (m_block_width * 0.5f), 0f);
            block.rectTransform.sizeDelta = new Vector2(m_block_width, block.rectTransform.sizeDelta.y);

            pos += m_block_width + m_block_interval;
        }

        // For example, health 5 of 10 with 3 blocks gives 1.5, which rounds up to 2 full blocks;
        // without a gun, every block is full.
        m_value = gun.instance != null ? Mathf.CeilToInt(gun.instance.health / gun.instance.max_health * m_num_blocks) : blocks.Length;

        if(gun.instance != null && m_last_health != gun.instance.health) {
            if(gun.instance.health < m_last_health) {
                // Only a drop restarts the pulse; a rise just records the new value.
                m_last_change = Time.time;
            }
            m_last_health = gun.instance.health;
        }

        // Goes from 0 just after a drop to 1 after m_pulse_length seconds.
        float pulse_t = Mathf.Clamp01((Time.time - m_last_change) / m_pulse_length);
        float alpha = Mathf.Lerp(m_pulse_alpha, m_normal_alpha, pulse_t);
        Color full = m_full_colour;
        full.a = alpha;
        Color empty = m_empty_colour;
        empty.a = alpha;

        for(int i=0; i<m_value; i++) {
            blocks[i].color = full;
        }

        for(int i=m_value; i<m_num_blocks; i++) {
            blocks[i].color = empty;
        }
    }
}
