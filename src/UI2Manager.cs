/*
 * Keeps a stack of open menu states and a name-to-template table, both reached through a static
 * instance. UI2MenuComponent pushes itself when its state is entered and pops itself when it is
 * left. Start fills the table, then spawns the "MainMenu" template under the state machine's top
 * state. Escape and the back button both play a sound and invoke the top menu's back event.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UI2Manager : MonoBehaviour
{

	public GameObject m_prototype_menu_text;
	public GameObject m_back_button;

	public List<GameObject> m_menu_templates;
	/// <summary>
	/// Filled in Start and keyed by each template's GameObject name; two templates with the same
	/// name make Dictionary.Add throw.
	/// </summary>
	private Dictionary<string,GameObject>   m_menu_template_dict = new Dictionary<string, GameObject>();

	private List<UI2MenuComponent> m_menu_stack = new List<UI2MenuComponent>();
    private static UI2Manager _m_instance;

    public static UI2Manager Instance
    {
        get
        {
            if (_m_instance == null)
            {
                _m_instance = FindObjectOfType<UI2Manager>();
            }
            return _m_instance;
        }
    }

    public static void OnMenuOpen(UI2MenuComponent menu) { Instance.OnMenuOpenInternal(menu); }
    public static void OnMenuClose(UI2MenuComponent menu) { Instance.OnMenuCloseInternal(menu); }
	/// <summary>
	/// Reads _m_instance directly, so it only works once Start has filled the table; an unknown
	/// name throws KeyNotFoundException.
	/// </summary>
	public static GameObject GetMenu(string menu_name) { return _m_instance.m_menu_template_dict[menu_name]; }

	private void OnMenuOpenInternal(UI2MenuComponent menu)
	{
		m_menu_stack.Add(menu);
	}
	private void OnMenuCloseInternal(UI2MenuComponent menu)
	{
		// Menus must close in the reverse of their opening order, so closing any menu but the top
		// one throws; on an empty stack the index is -1 and the indexer throws.
		if (menu != m_menu_stack[m_menu_stack.Count - 1])
			throw (new ApplicationException("Wrong menu"));
		m_menu_stack.RemoveAt(m_menu_stack.Count - 1);
	}
	private UI2MenuComponent GetTopMenu()
	{
		return (m_menu_stack.Count > 0 ? m_menu_stack[m_menu_stack.Count - 1] : null);
	}

	private void Start()
    {
		_m_instance = this;

        foreach (GameObject menu in m_menu_templates)
			m_menu_template_dict.Add(menu.name, menu);

        State mainmenu_state = StateMachine.TopState.SpawnSubState(GetMenu("MainMenu"));
		
		m_back_button.SetActive(false);
	}

	private void Update()
    {
		UI2MenuComponent top_menu = GetTopMenu();
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            OnBackButtonClicked();
		}

        m_prototype_menu_text.SetActive(false);
        m_back_button.SetActive(false);
    }

    public static GameObject GetCurrentMenu()
    {
        UI2MenuComponent menu = _m_instance.GetTopMenu();
        return (menu != null) ? menu.gameObject : null;
    }

    public void OnBackButtonClicked()
    {
        SFX.Play(ESound.UI_MENU_SMALL_NEGATIVE);
        UI2MenuComponent top_menu = GetTopMenu();
        if (top_menu != null && top_menu.OnBackButtonClicked != null)
            top_menu.OnBackButtonClicked.Invoke();

    }
    public void OnCloseTipClicked()
    {
    }

	public void QuitApplication()
	{
		Application.Quit();
	}
}
