using UnityEngine;

/// <summary>
/// A hierarchical state with Enter, Main and Leave phases and up to four child slots. The parent's
/// OnMain is skipped while any child marked as inhibiting is running.
/// </summary>
public class State : MonoBehaviour
{
    public enum ExitAction
    {
        /// <summary>
        /// These comments describe the effect of ExitState below.
        /// </summary>
        Destroy,   // will call Pools.Free() on this state upon removal
        Disable,   // will call gameObject.SetActive(false) on this state upon removal
        None       // caller is responsible for freeing this state
    }

    public enum Result
    {
        Finished,
        Continue
    }

    public enum Stage
    {
        Start,
        EnterBegin,
        Enter,
        EnterEnd,
        MainBegin,
        Main,
        MainEnd,
        LeaveBegin,
        Leave,
        LeaveEnd,
        Finished,
    }


    // Used to store both the current and next state on this frame.
    // We need to store the next state that is spawned (and not immediately update it)
    // because some state machines tick as a list, so we need to allow the scope of states
    // being added while they are iterated to be limited to the end of the frame.
    public class SubState
    {        
        public State  m_state;
        public State  m_next_state;
        public bool m_inhibits_update = true;
        public bool m_next_inhibits_update = true;
    }

    private Stage m_stage;

    private bool m_leave_requested;

    public ExitAction m_exit_action;    
    public State m_parent;

    private SubState[] m_substates = new SubState[]{
        new SubState(),
        new SubState(),
        new SubState(),
        new SubState()
    };


    public State GetParent()
    {
        return m_parent;
    }

    // called the first time this state is entered:
    public virtual void OnEnterBegin()
    {
    }

    // return Continue while entering:
    public virtual State.Result OnEnter()
    {
        return Result.Finished;
    }

    // called when OnEnter transitions to Finished:
    public virtual void OnEnterEnd()
    {
    }

    // called when state is the first state to run in OnMain
    public virtual void OnMainBegin()
    {
    }

    // return Continue while this state should remain updating:
    public virtual State.Result OnMain()
    {
        return Result.Continue;
    }

    // called when OnMain transitions to Finished:
    public virtual void OnMainEnd()
    {
    }

    // called when state transitions to Leave.
    // this state should do a shorter, controlled exit.
    public virtual void OnLeaveBegin()
    {
    }

    public virtual State.Result OnLeave()
    {
        return Result.Finished;
    }

    // called when state reaches the Finished phase:
    public virtual void OnLeaveEnd()
    {
    }

    /// <summary>
    /// New SubState arrays are created, so a pooled state that is reused starts with no children
    /// from its last run.
    /// </summary>
    void ResetState()
    {
        m_stage = Stage.Start;
        m_leave_requested = false;
        m_substates = new SubState[]{
            new SubState(),
            new SubState(),
            new SubState(),
            new SubState()
        };
    }

    private void ExitState(State state)
    {
        if (state.m_exit_action == ExitAction.Destroy)
        {
            Pools.Free(state.gameObject);
        }
        else if (state.m_exit_action == ExitAction.Disable)
        {
            state.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills an empty slot at once; otherwise the state is queued as next and replaces any pending
    /// one. The running state is then told to leave.
    /// </summary>
    public State SpawnSubState(State state, int index = 0, bool inhibits_update = true)
    {
        var substate = m_substates[index];
        // ResetState runs even when the state is only queued, which wipes any children it already
        // had.
        state.ResetState();
        if (substate.m_state == null)
        {
            substate.m_state = state;
            substate.m_inhibits_update = inhibits_update;
        }
        else
        {
            if (substate.m_next_state)
            {
                // next state will never be updated in this case because the current state
                // tried to spawn another state before getting a change to update, so release the next_state
                ExitState(substate.m_next_state);
            }
            substate.m_next_state = state;
            substate.m_next_inhibits_update = inhibits_update;
        }

        state.m_parent = this;

        return state;
    }

    public T SpawnSubState<T>(string name, int index = 0, bool inhibits_update = true) where T : State
    {
        var go = new GameObject(name);
        return (T)SpawnSubState(go.AddComponent<T>(), index, inhibits_update);
    }

    public State SpawnSubState(GameObject go, int index = 0, bool inhibits_update = true)
    {
        return SpawnSubState(go.GetComponent<State>(), index, inhibits_update);
    }

    public State GetSubState(int index = 0)
    {
        return m_substates[index].m_state;
    }

    public bool HasSubState(int index = 0)
    {
        return GetSubState(index) != null;
    }

    /// <summary>
    /// Drives this state one step per call; several stage steps can run within one call.
    /// </summary>
    public virtual State.Result StateUpdate()
    {
        if (m_stage == Stage.Start)
        {
            gameObject.SetActive(true);
            m_stage = Stage.EnterBegin;
        }

        if (IsInEnter())
        {
            if (m_stage == Stage.EnterBegin)
            {
                OnEnterBegin();
                m_stage = Stage.Enter;
            }
            if (m_stage == Stage.Enter && OnEnter() == Result.Finished)
            {
                m_stage = Stage.EnterEnd;
            }
            if (m_stage == Stage.EnterEnd)
            {
                OnEnterEnd();
                // A Leave() called during Enter skips Main entirely.
                m_stage = m_leave_requested ? Stage.LeaveBegin : Stage.MainBegin;
            }
        }

        if (IsInMain())
        {
            var should_inhibit_update = false;
            for (var i = 0; i < m_substates.Length; ++i)
            {
                var substate = m_substates[i];                
                if (substate.m_state != null)
                {                    
                    // When we have a next state, tell the current (running) state that it should leave.
                    // This allows states to hand off, so you can switch between two states such as
                    // MainGameState and PauseMenuState while overlapping OnEnter/OnLeave logic.
                    if (substate.m_next_state != null)
                    {
                        substate.m_state.Leave();
                    }

                    // A child whose leave finishes returns Finished here and is freed in the same
                    // call; the queued state is then promoted below.
                    if (substate.m_state.StateUpdate() == Result.Finished)
                    {
                        ExitState(substate.m_state);
                        substate.m_state = null;
                    }
                }

                // if current state is finished, and next state is available, start ticking next state.
                // note: we get to this point of code when we just had a transition as well because the 
                // above stateUpdate() call will immediately evaluate the new state. so the above code may
                // have had a current state and now it won't.
                if (substate.m_state == null && substate.m_next_state != null)
                {
                    substate.m_state = substate.m_next_state;
                    substate.m_inhibits_update = substate.m_next_inhibits_update;
                    substate.m_next_state = null;
                }

                // Inhibition is checked after promotion, so a promoted state already blocks the
                // parent's OnMain on this tick.
                if (substate.m_state != null && substate.m_inhibits_update)
                {
                    should_inhibit_update = true;
                }                
            }

            if (m_stage == Stage.MainBegin)
            {
                OnMainBegin();
                m_stage = Stage.Main;
            }
            if (m_stage == Stage.Main)
            {                
                if (m_leave_requested)
                {
                    m_stage = Stage.MainEnd;
                }
                // if we have a current state and we aren't inhibiting to this level then
                // we should continue to update
                else if (!should_inhibit_update && OnMain() == Result.Finished)
                {
                    m_stage = Stage.MainEnd;
                }
            }
            if (m_stage == Stage.MainEnd)
            {
                OnMainEnd();
                m_stage = Stage.LeaveBegin;
            }
        }

        if (IsInLeave())
        {
            bool has_child_state = false;
            for (var i = 0; i < m_substates.Length; ++i)
            {
                var substate = m_substates[i];
                // A queued next state is never promoted while leaving, so release it now
                if (substate.m_next_state != null)
                {
                    ExitState(substate.m_next_state);
                    substate.m_next_state = null;
                }
                if (substate.m_state != null)
                {                    
                    substate.m_state.Leave();
                    if (substate.m_state.StateUpdate() == Result.Finished)
                    {
                        ExitState(substate.m_state);
                        substate.m_state = null;
                    }
                    else
                    {
                        has_child_state = true;
                    }
                }
            }

            // The parent's own leave steps wait until every child has reached Finished.
            if (!has_child_state)
            {
                if (m_stage == Stage.LeaveBegin)
                {
                    OnLeaveBegin();
                    m_stage = Stage.Leave;
                }
                if (m_stage == Stage.Leave && OnLeave() == Result.Finished)
                {
                    m_stage = Stage.LeaveEnd;
                }
                if (m_stage == Stage.LeaveEnd)
                {
                    OnLeaveEnd();
                    m_stage = Stage.Finished;
                }
            }
        }

        return m_stage == Stage.Finished ? State.Result.Finished : State.Result.Continue;
    }

    public void Leave()
    {
        m_leave_requested = true;
    }

    public bool IsInEnter()
    {
        return m_stage == Stage.EnterBegin || m_stage == Stage.Enter || m_stage == Stage.EnterEnd;
    }

    public bool IsInMain()
    {
        return m_stage == Stage.MainBegin || m_stage == Stage.Main || m_stage == Stage.MainEnd;
    }

    public bool IsInLeave()
    {
        return m_stage == Stage.LeaveBegin || m_stage == Stage.Leave || m_stage == Stage.LeaveEnd;
    }

    public bool IsFinished()
    {
        return m_stage == Stage.Finished;
    }
}


public class StateMachine : MonoBehaviour
{
    public static State TopState;

    public static void Init()
    {
        var sm = new GameObject("StateMachine");
        var sm_comp = sm.AddComponent<StateMachine>();

        var top_state = new GameObject("TopState");        
        TopState = top_state.AddComponent<State>();

        top_state.transform.parent = sm.transform;
    }

    /// <summary>
    /// Must be called from outside each frame; the whole tree is driven by this one call.
    /// </summary>
    public static void Update()
    {
        TopState.StateUpdate();
    }
}
