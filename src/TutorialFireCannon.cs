/*
 * Pauses the game with an OK prompt; after OK it resumes, shows an n/3 counter, and counts cannon
 * fires with time exactly 0, reporting completion on the third.
 */
using UnityEngine;
using TMPro;

public class TutorialFireCannon : TutorialBase
{
    public enum EStage
    {
        WaitForOk,
        WaitForFire,
    }


    public UI2Box          m_ok_button;
    public TextMeshProUGUI m_counter_text;

    public EStage m_stage;
    public int m_counter;

    public void OnEnable()
    {
        m_ok_button.gameObject.SetActive(true);
        m_counter_text.gameObject.SetActive(false);
        m_stage = EStage.WaitForOk;
        m_counter = 0;
        m_counter_text.text = string.Format("{0}/3", m_counter);
        Time.timeScale = 0;
    }

    override public void OnWeaponFire(WeaponType weapon, bool weak, float time)
    {
        // Only a cannon fire whose time equals 0 counts, and only after OK has been pressed.
        if (m_stage == EStage.WaitForFire && weapon == WeaponType.Cannon && time == 0)
        {
            m_counter++;
            m_counter_text.text = string.Format("{0}/3", m_counter);

            // The equality check reports completion once, at the third count; for example, the
            // counter goes 1/3, 2/3, then 3/3 and completes.
            if (m_counter == 3)
            { 
                TutorialManager.OnTutorialComplete(this);
            }
        }
    }

    public void OnOKClicked()
    {
        if (m_stage == EStage.WaitForOk)
        {
            m_ok_button.gameObject.SetActive(false);
            m_counter_text.gameObject.SetActive(true);
            Time.timeScale = 1.0f;
            m_stage = EStage.WaitForFire;
        }
    }

    public void OnDisable()
    {
        // Disabling the tutorial always restores normal speed, even if OK was never pressed.
        Time.timeScale = 1.0f;
    }
}
