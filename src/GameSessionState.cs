/*
 * Resets the game score, makes the requested level current, and runs a GameState child; on
 * leaving, it sets the background back to config 0.
 */
using UnityEngine;
public class GameSessionState : State
{
    public override void OnEnterBegin()
    {
        game.Instance.ResetGameScore();
        game.Instance.m_current_level = game.Instance.m_requested_level;
        SpawnSubState<GameState>("GameState");
    }

    public override void OnLeaveEnd()
    {
        var bg_test = FindObjectOfType<BGTest>();
        bg_test.m_current_config = 0;
    }
}
