/*
 * Drives a vertical boss health bar with two fills: a fast bar that follows current health quickly
 * and a slow trailing bar that drains only after health has stopped falling for a delay. Each
 * frame it decides visibility from game state, eases both fill amounts, switches the children on
 * or off when visibility changes, and slides the box along x between an on-screen offset and a
 * hidden position. The static instance points at the most recently enabled box. The health fields
 * are public values the bar reads; nothing here lowers m_boss_current_health.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI2BossHealthBox : MonoBehaviour
{
	/// <summary>
	/// OnDisable clears this only if it still points at the box being disabled, so an older box
	/// going away leaves a newer box's reference in place.
	/// </summary>
	public static UI2BossHealthBox instance;

	public RectTransform m_slow_fill_transform;
	public RectTransform m_fast_fill_transform;

	public bool m_on_screen;
	public bool m_read_from_game = true;
	public float m_slow_fill_amount = 1;
	public float m_fast_fill_amount = 1;
	public float m_fast_fill_speed = 10;
	public float m_slow_fill_speed = 0.05f;
	public float m_slow_fill_delay = 0.5f;
	public float m_appear_speed = 10;
	public float m_screen_edge_offset = -3;
	/// <summary>
	/// Starts true while m_on_screen starts false, so with game reading off the first Update sees a
	/// change and hides the children.
	/// </summary>
	bool m_previous_on_screen = true;

	public float m_boss_max_health = 100;
	public float m_boss_current_health = 100;
	public float m_boss_prev_health = 100;
	public float m_last_lose_health_time = 0;

	public Color m_slow_bar_colour;
	public Color m_normal_health_colour;
	public Color m_low_health_colour;

	public GameObject m_active_boss;

	RectTransform m_rect_transform;

	void OnEnable()
	{
		instance = this;

		m_rect_transform = GetComponent<RectTransform>();
	}

	void OnDisable()
	{
		if(instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		// Read from game
		if(m_read_from_game && Application.isPlaying)
		{
			// Snapshots the old state before recomputing, so the show/hide block below sees a
			// change only on the frame visibility flips.
			m_previous_on_screen = m_on_screen;
			m_on_screen = false;
			if(game.Instance.isPlaying && gun.instance != null && m_active_boss != null && m_active_boss.activeInHierarchy)
			{
				m_on_screen = true;
			}
		}


		// Inherit from boss health
		if(Application.isPlaying)
		{
			// Any drop since last frame restarts the slow bar's delay timer.
			if(m_boss_current_health < m_boss_prev_health)
			{
				m_last_lose_health_time = Time.time;
			}
			// Fraction of full health, e.g. 40 of 100 gives 0.4.
			float health_target = m_boss_current_health / m_boss_max_health;
			m_fast_fill_amount = Utils.MoveTowards(m_fast_fill_amount, health_target, Time.deltaTime * m_fast_fill_speed, 1f);
			// With the default delay of 0.5, the slow bar holds still until half a second passes
			// with no further damage, then drains at m_slow_fill_speed per second.
			if(Time.time - m_last_lose_health_time > m_slow_fill_delay)
			{
				m_slow_fill_amount = Utils.MoveTowards(m_slow_fill_amount, health_target, Time.deltaTime * m_slow_fill_speed, 1f);
			}
			// Stored after the comparison so the next frame compares against this frame's value.
			m_boss_prev_health = m_boss_current_health;
		}


		//show/hide objects
		if(m_previous_on_screen != m_on_screen)
		{
			// Toggles the children rather than this object, so Update keeps running while the bar
			// is hidden.
			for(int i=0; i<gameObject.transform.childCount; ++i)
			{
				GameObject child = gameObject.transform.GetChild(i).gameObject;
				if(child)
				{
					child.SetActive(m_on_screen);
				}
			}
			m_previous_on_screen = m_on_screen;
		}


		// Look
		m_slow_fill_transform.GetComponent<Image>().color = m_slow_bar_colour;
		// Blends 10% per frame toward the low-health colour once the fast fill is 0.2 or less, so
		// the colour fades rather than snaps.
		m_fast_fill_transform.GetComponent<Image>().color =
			Color.Lerp(
				m_fast_fill_transform.GetComponent<Image>().color,
				(m_fast_fill_amount > 0.2f ? m_normal_health_colour : m_low_health_colour),
				0.1f);

		// Bar length is the box's height; both fills scale on the vertical axis.
		float length = m_rect_transform.sizeDelta.y;

		// Actual bar
		float health_amount = length * m_fast_fill_amount;
		m_fast_fill_transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, length * m_fast_fill_amount);

		// Shadow/flare
		m_slow_fill_transform.anchoredPosition = new Vector2(0, health_amount);
		float health_delta = (m_slow_fill_amount - m_fast_fill_amount);
		// The slow fill sits on top of the fast fill and covers the gap; e.g. length 200, slow
		// 0.6, fast 0.4: fast is 80 tall, slow starts at y 80 and is 40 tall.
		m_slow_fill_transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, length * (m_slow_fill_amount - m_fast_fill_amount));

		// Position
		float target_xpos = (m_on_screen ? m_screen_edge_offset : 0.5f);
		// The large HUD moves both targets 4 units further in the negative x direction.
		if(GameSettings.GetUseLargeHUD()) target_xpos -= 4;
		Vector2 pos = m_rect_transform.anchoredPosition;
		pos.x = Utils.MoveTowards(pos.x, target_xpos, m_appear_speed * Time.deltaTime, 1000f);
		m_rect_transform.anchoredPosition = pos;
	}
}
