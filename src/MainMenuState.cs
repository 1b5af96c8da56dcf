/*
 * Runs the main menu as a State. On entry it hides a template text box and seeds two scrolling
 * messages. Each frame it shows the active profile's name and hi score and slides every message
 * left. The button handlers close this screen and spawn a sub-state in slot 0. Messages are pooled
 * copies of the template, laid out end to end starting just past the parent's right edge, and
 * tracked in m_scrolling_text_boxes. OnEnterBegin must run before AddMessage or OnMain, since it
 * creates the text generator and its settings.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MainMenuState : State
{
	public Text HiScoreBox;
	public Text UserNameBox;	
	
	public Text m_initial_scrolling_text_box;
	/// <summary>
	/// Messages currently scrolling. A slot becomes null when its message leaves the left edge, and
	/// AddMessage refills null slots before growing the list.
	/// </summary>
	public List<RectTransform> m_scrolling_text_boxes;
	
	private TextGenerator m_text_gen;
	private TextGenerationSettings m_text_gen_settings;
	
	
	public override void OnEnterBegin()
	{
		if(m_scrolling_text_boxes == null)
		{
			m_scrolling_text_boxes = new List<RectTransform>();
		}
		
		m_initial_scrolling_text_box.gameObject.SetActive(false);
		
		m_text_gen = new TextGenerator();
		// The template's settings with a huge extent, so GetPreferredWidth measures the text on a
		// single line; scale factor 1 keeps that width in sizeDelta units.
		m_text_gen_settings = m_initial_scrolling_text_box.GetGenerationSettings(Vector2.one * 10000f);
		m_text_gen_settings.scaleFactor = 1f;
		
		AddMessage("Hellomynameisdana");
		AddMessage("Thisisanothermessage");
	}
	
	void AddMessage(string msg)
	{
		GameObject new_scroller = Pools.Alloc(m_initial_scrolling_text_box.gameObject, Pools.AllocFlags.ACTIVATE);
		new_scroller.transform.SetParent( m_initial_scrolling_text_box.transform.parent, false );
		new_scroller.GetComponent<Text>().text = msg;
		new_scroller.SetActive(true);
		
		Text text_component = new_scroller.GetComponent<Text>();
		text_component.text = msg;
		text_component.color = game.Instance.ui_settings.primary_color;
		text_component.fontSize = game.Instance.ui_settings.main_menu_scroll_font_size;
		
		RectTransform rt_new_message = new_scroller.GetComponent<RectTransform>();
		
		RectTransform parent_transform = new_scroller.transform.parent.GetComponent<RectTransform>();
		
		m_text_gen_settings.fontSize = game.Instance.ui_settings.main_menu_scroll_font_size;
		// The box is sized to the measured text width, so spacing below is measured from the real
		// end of each message.
		float preferredWidth = m_text_gen.GetPreferredWidth(msg, m_text_gen_settings);
		rt_new_message.sizeDelta = new Vector2(preferredWidth, rt_new_message.sizeDelta.y);
			
		//clamp the new messages to the right of the parent transform
		float anchor = parent_transform.rect.width + 10f;
		
		
		for(int i=0; i<m_scrolling_text_boxes.Count; i++)
		{
			//find the x coord of the right of the existing message boxes
			if( m_scrolling_text_boxes[i] != null )
			{
				// The anchor becomes the furthest right edge plus spacing. For example, a box at x
				// 900 that is 300 wide, with spacing 50, moves the anchor to 1250 if the parent is
				// narrower than 1240.
				anchor = Mathf.Max(anchor, m_scrolling_text_boxes[i].anchoredPosition.x + m_scrolling_text_boxes[i].sizeDelta.x + game.Instance.ui_settings.main_menu_scroll_spacing );
			}
		}
		
		rt_new_message.anchoredPosition = new Vector2(anchor, 0f);
		
		for(int i=0; i<m_scrolling_text_boxes.Count; ++i )
		{
			// Filling a free slot returns early, so GatherElements below runs only when the list
			// grows.
			if(m_scrolling_text_boxes[i] == null)
			{
				m_scrolling_text_boxes[i] = rt_new_message;
				return;
			}
		}
		
		m_scrolling_text_boxes.Add(rt_new_message);
		
		UIBaseAnimationComponent anim = parent_transform.GetComponent<UIBaseAnimationComponent>();
		anim.GatherElements();
	}
	
	public override Result OnMain()
	{
		if( !HasSubState(0) )
		{
			UIScreenAnimator.OpenScreen(this);
		}
		
		UserNameBox.text = ProfileManager.active_profile.user_name ;
		HiScoreBox.text = string.Format("Hi Score: {0}",ProfileManager.active_profile.hi_score);

		//scroll the messages
		int num_messages = 0;
		for(int i=0; i<m_scrolling_text_boxes.Count; ++i)
		{
			if( m_scrolling_text_boxes[i] != null )
			{
				Vector2 pos = m_scrolling_text_boxes[i].anchoredPosition;
				Vector2 size = m_scrolling_text_boxes[i].sizeDelta;
				
				// Scroll speed is in units per second, scaled by the frame time.
				pos.x -= game.Instance.ui_settings.main_menu_scroll_speed * Time.deltaTime;
				
				// A message is freed and its slot nulled only once its right edge passes x 0.
				if(pos.x + size.x < 0f)
				{
					Pools.Free(m_scrolling_text_boxes[i].gameObject);
					m_scrolling_text_boxes[i] = null;
				}
				else
				{
					m_scrolling_text_boxes[i].anchoredPosition = pos;
					++num_messages;
				}				
			}
		}
		
		// Keeps at least two messages on the go; the frame count makes each new text differ.
		if(num_messages < 2)
		{
			if( Random.Range(0f, 1f) > 0.5f)
			{
				AddMessage("This is a moderately long scrolling message "+Time.frameCount);
			}
			else
			{
				AddMessage("Short scrolling message "+Time.frameCount);
			}	
		}
		
		return Result.Continue;
	}

	public override void OnLeaveBegin()
	{
		UIScreenAnimator.CloseScreen(this);
	}
	
	/// <summary>
	/// The sub-state takes slot 0, which OnMain checks so this screen is not reopened while the map
	/// or profile screen is up.
	/// </summary>
	public void OnNewGameClick()
	{
		//show map select
		UIScreenAnimator.CloseScreen(this);
		SpawnSubState(game.Instance.ui_objects.mapscreenui, 0, true);
		SFX.Play(ESound.UI_MENU_SMALL_POSITIVE);
	}
	
	public void ChangeProfileClick()
	{
        UIScreenAnimator.CloseScreen(this);
		SpawnSubState(game.Instance.ui_objects.profileselectui, 0, true);
		SFX.Play(ESound.UI_MENU_SMALL_POSITIVE);	
	}
}
