using UnityEngine;
using System.Text.RegularExpressions;

public class UI2TipsMenu : MonoBehaviour 
{
	// Inspector
	public GameObject[] m_panels;

	// Fields
	GameObject m_panel_visible;
	private UI2MenuComponent m_menu;

	// Methods
	public void OnMenuOpen()
	{
		m_menu = this.GetComponent<UI2MenuComponent>();
		
		// The game is paused while tips are open; OnMenuClose sets the time scale back to 1, or to 0
		// under the pause menu.
		Time.timeScale = 0;

		m_panel_visible = null;
		if( game.Instance.isPlaying )
		{
			// If there's level information then see if there's a matching menu to show
			Match match = Regex.Match( game.CurrentLevel.m_title, @"(\d*\.\d*)" );
			if( match.Success )
			{
				string level = match.Groups[0].Value;
				for( int i = 0; i < m_panels.Length; i++ )
				{
					if( m_panels[i].name == level )
					{
						m_panel_visible = m_panels[i];
						break;
					}
				}
			}
		}
		else
		{
			// The tips are activated from a button on the main menu, so work out from the parent game object which tips to show
			GameObject parent = m_menu.GetParent().gameObject;
			for( int i = 0; i < m_panels.Length; i++ )
			{
				if( m_panels[i].name == parent.name )
				{
					m_panel_visible = m_panels[i];
					break;
				}
			}
		}

		// Show only the selected panel
		foreach( GameObject panel in m_panels )
		{
			panel.SetActive( panel == m_panel_visible );
		}

		// If we have a selected panel, deactivate all text parts except mobile controls
		if( m_panel_visible != null )
		{
			// The mobile text is shown only when both children exist; otherwise the panel's text
			// is left as it is.
			Transform mobile_text = m_panel_visible.transform.FindChild("MobileText");
			Transform pc_text = m_panel_visible.transform.Find("PCText");

			if( mobile_text != null && pc_text != null )
			{
				mobile_text.gameObject.SetActive( true );
				pc_text.gameObject.SetActive( false );
			}
		}
		else
		{
			// With no matching panel the menu closes at once.
			m_menu.Leave();
		}
	}

	public void OnMenuClose()
	{
		Time.timeScale = game.Instance.isPaused ? 0 : 1;
	}

	public void OnExitClicked()
	{
		m_menu.Leave();
	}
}
