/*
 * Draws one objective row from its public fields, redone every frame and also in the editor. It
 * copies m_text and a state colour into whichever of the Unity Text and TextMeshPro boxes is
 * assigned, shows the star image matching the count, shows the tick or cross matching the state,
 * and sets the UIAlpha alpha. Other code, such as ObjectivesPanel, writes the fields, and this
 * Update renders them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[ExecuteInEditMode]
public class ObjectiveInfo : MonoBehaviour {
	
	public GameObject m_stars_one;
	public GameObject m_stars_two;
	public GameObject m_stars_three;
	public GameObject m_tick;
	public GameObject m_cross;
	public Text   m_text_box;	
	
	public TextMeshProUGUI m_tmpro_text_box;	
	
	public Color m_normal_colour;
	public Color m_fail_colour;
	public Color m_success_colour;
	
	public ObjectiveTracker.State m_state;
	
	public int m_num_stars;
	public string m_text;
	
	public float m_alpha = 1.0f;
	
	// Update is called once per frame
	void Update ()
	{
		GetComponent<UIAlpha>().alpha = m_alpha;
		
		if(m_text_box != null)
		{
			m_text_box.text = m_text;
		}	
		
		if(m_tmpro_text_box != null)
		{
			m_tmpro_text_box.text = m_text;
		}	

		// Only counts 1 to 3 have an image; any other value, including 0, hides all three.
		switch( m_num_stars )
		{
			case 1:
				m_stars_one.SetActive(true);
				m_stars_two.SetActive(false);
				m_stars_three.SetActive(false);
				break;
			case 2:
				m_stars_one.SetActive(false);
				m_stars_two.SetActive(true);
				m_stars_three.SetActive(false);
				break;
			case 3:
				m_stars_one.SetActive(false);
				m_stars_two.SetActive(false);
				m_stars_three.SetActive(true);
				break;
			default:
				m_stars_one.SetActive(false);
				m_stars_two.SetActive(false);
				m_stars_three.SetActive(false);
				break;
		}

		// A state outside the three cases leaves the icons as they were and the text white.
		Color text_color = Color.white;
		switch( m_state )
		{
			case ObjectiveTracker.State.Normal:
				m_tick.SetActive(false);
				m_cross.SetActive(false);
				// The text colour takes the row's m_alpha, so dimmed rows fade their text as well.
				text_color = m_normal_colour.SetAlpha(m_alpha);
				break;
			case ObjectiveTracker.State.Success:
				m_tick.SetActive(true);
				m_cross.SetActive(false);
				text_color = m_success_colour.SetAlpha(m_alpha);
				break;
			case ObjectiveTracker.State.Fail:
				m_tick.SetActive(false);
				m_cross.SetActive(true);
				text_color = m_fail_colour.SetAlpha(m_alpha);
				break;
			default:
				break;				
		}
		
		if(m_text_box != null)
		{
			m_text_box.color = text_color;
		}	
		
		if(m_tmpro_text_box != null)
		{
			m_tmpro_text_box.color = text_color;
		}	


	}
}
