/*
 * Each frame activates exactly one of the two HUD controllers according to GameSettings.bLargeHud,
 * and reports which one is active.
 */
using UnityEngine;

public class UI2HudManager : MonoBehaviour
{
	public UI2HudController m_standard_hud;
	public UI2HudController m_large_hud;
    
	// Update is called once per frame
	void Update()
	{
		m_standard_hud.gameObject.SetActive(!GameSettings.bLargeHud);
		m_large_hud.gameObject.SetActive(GameSettings.bLargeHud);
	}

	public bool GetUseLargeHUD()
	{
		return m_large_hud.gameObject.activeSelf;
	}
}
