/*
 * Pauses the game while asking the player to select the beam weapon. After OK it resumes and waits
 * for a beam fire with time over 0.5 before reporting completion. It completes at once if, while
 * waiting for selection, no game is playing or there is no gun. Disabling it always sets timeScale
 * back to 1.
 */
using UnityEngine;
using TMPro;

public class TutorialBeam : TutorialBase
{
    public enum EStage
    {
        WaitForSelect,
        WaitForOk,
        WaitForFire,
    }


    public TextMeshProUGUI m_select_lightning_text;
    public TextMeshProUGUI m_fire_lightning_text;
    public UI2Box          m_ok_button;

    public EStage m_stage;

    public void OnEnable()
    {
        m_select_lightning_text.gameObject.SetActive(true);
        m_fire_lightning_text.gameObject.SetActive(false);
        m_ok_button.gameObject.SetActive(false); 
        m_stage = EStage.WaitForSelect;   
        // Update still runs at timeScale 0, so the selection check keeps polling while the game is
        // paused.
        Time.timeScale = 0;
    }

	override public void OnWeaponFire(WeaponType weapon, bool weak, float time)
	{
        // Only a beam fire with time above 0.5 in the fire stage counts; the weak flag is ignored.
        if (m_stage == EStage.WaitForFire && weapon == WeaponType.Beam && time > 0.5f)
        {                        
            TutorialManager.OnTutorialComplete(this);
        }
    }

    public void OnOKClicked()
    {
        // OK presses outside the WaitForOk stage are ignored.
        if (m_stage == EStage.WaitForOk)
        {
            m_ok_button.gameObject.SetActive(false);
            Time.timeScale = 1.0f; 
            m_stage = EStage.WaitForFire;
        }
    }

    public void OnDisable()
    {
        Time.timeScale = 1.0f;
    }

    public void Update()
    {
        if (m_stage == EStage.WaitForSelect)
        {
            if (game.Instance.isPlaying && gun.instance != null)
            {
                // Selecting the beam swaps the prompt text and shows OK, but the game stays paused
                // until OK is pressed.
                if (gun.instance.current_weapon == WeaponType.Beam)
                {
                    m_select_lightning_text.gameObject.SetActive(false);
                    m_fire_lightning_text.gameObject.SetActive(true);
                    m_ok_button.gameObject.SetActive(true);
                    m_stage = EStage.WaitForOk;
                }
            }
            else
            {
                // With no game playing or no gun, the tutorial finishes instead of waiting.
                TutorialManager.OnTutorialComplete(this);
            }
        }        
    }
}
