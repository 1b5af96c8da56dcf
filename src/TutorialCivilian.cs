/*
 * Pauses the game and shows an OK button; clicking it resumes normal speed and reports completion,
 * and disabling it also sets timeScale to 1.
 */
using UnityEngine;
using TMPro;

public class TutorialCivilian : TutorialBase
{
    public enum EStage
    {
        WaitForOk
    }


    public UI2Box m_ok_button;

    public EStage m_stage;

    public void OnEnable()
    {
        m_ok_button.gameObject.SetActive(true);
        m_stage = EStage.WaitForOk;
        Time.timeScale = 0;
    }

    public void OnOKClicked()
    {
        if (m_stage == EStage.WaitForOk)
        {
            m_ok_button.gameObject.SetActive(false);
            Time.timeScale = 1.0f;
            TutorialManager.OnTutorialComplete(this);
        }
    }

    public void OnDisable()
    {
        Time.timeScale = 1.0f;
    }
}
