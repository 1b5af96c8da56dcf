/*
 * Runs a modal text-entry screen. Show fills the shared scene instance with title and default
 * text, shows cancel only when allowed, stores both callbacks and validates at once; the caller
 * gets the object back to enter it. Each edit revalidates, and button 0 is enabled only when the
 * validator accepts the text. A click passes the button index and text to the completion callback,
 * then leaves; leaving finishes only when the animator's transition reaches 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnterNameUI : State {
    public delegate bool EnterNameValidate(string text);
    public delegate void EnterNameComplete(int button_result, string text_result);

    public Text m_title;
    public InputField m_input;
    public Text[] m_buttons;

    EnterNameValidate m_validate_callback;
    EnterNameComplete m_complete_callback;

    public static GameObject Show(string title_text, string default_text, bool allow_cancel, EnterNameValidate validate_callback, EnterNameComplete complete_callback) {
        GameObject ui_object = game.Instance.ui_objects.changenameui;
        EnterNameUI ui = ui_object.GetComponent<EnterNameUI>();
        ui.m_title.text = title_text;
        ui.m_input.text = default_text;

        ui.m_buttons[0].transform.parent.gameObject.SetActive(true);
        ui.m_buttons[1].transform.parent.gameObject.SetActive(allow_cancel);

        ui.m_validate_callback = validate_callback;
        ui.m_complete_callback = complete_callback;
        // Run now so button 0 matches the default text before any edit.
        ui.Validate();

        return ui_object;
    }

    public void OnClicked(int i) {
        m_complete_callback(i, m_input.text);
        Leave();
    }

    public void OnChange() {
        Validate();
    }

    public override void OnEnterBegin() {
        UIScreenAnimator.OpenScreen(this);
    }

    public override void OnLeaveBegin() {
        UIScreenAnimator.CloseScreen(this);
    }

    public override State.Result OnLeave() {
        // Returns Continue while the close animation is still running.
        return GetComponent<UIScreenAnimator>().m_transition == 0f ? State.Result.Finished : State.Result.Continue;
    }

    void Validate() {
        bool valid = true;
        // With no validator, any text is accepted, including empty.
        if(m_validate_callback != null) {
            valid = m_validate_callback(m_input.text);
        }
        m_buttons[0].transform.parent.GetComponent<Button>().interactable = valid;
    }
}
