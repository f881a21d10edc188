using System.Collections.Generic;
using System;

/// <summary>
/// Implementation of state machine
/// </summary>
public class StateMachine
{
    /// <summary>
    /// One deferred request; StateId is unused for pop commands.
    /// </summary>
    internal struct CommandStruct
    {
        public EStateCommand StateCommand;
        public int StateId;
    }

    /// <summary>
    /// A queue, so commands run in the order they were requested.
    /// </summary>
    Queue<CommandStruct> m_CommandQueue;        // Queue of command to execute
    List<int> mCurrentStates;                   // Stack of current canvas states
    /// <summary>
    /// Set only by ChangeState and Override; push and pop leave it unchanged.
    /// </summary>
    public int State { get; set; }              // Current active canvas state
    Dictionary<int, StateObject> m_StateMap;    // List of added state

    public StateMachine()
    {
        m_CommandQueue = new Queue<CommandStruct>();
        m_StateMap = new Dictionary<int, StateObject>();
        mCurrentStates = new List<int>();
    }

    /// <summary>
    /// Clears all the states in the state machine
    /// </summary>
    public void Clear()
    {
        // Flushes pending commands, queues a pop of every state and runs it now, so each OnExit
        // fires before the map is emptied.
        PopAllStates(true);
        InternalUpdateCommands();

        if (m_CommandQueue != null) m_CommandQueue.Clear();
        if (mCurrentStates != null) mCurrentStates.Clear();
        if (m_StateMap != null) m_StateMap.Clear();
    }

    /// <summary>
    /// Registers a callback to the specific state
    /// </summary>
    /// <param name="aState">State to register the callback.</param>
    /// <param name="aAction">Action to be called.</param>
    /// <param name="aCallback">Callback to be added to the specific action.</param>
    public void Register(Enum aState, EStateAction aAction, Action aCallback)
    {
        // States are keyed by their enum's integer value, so two enums sharing a value map to the
        // same state.
        int id = Convert.ToInt32(aState);

        if (!m_StateMap.ContainsKey(id))
        {
            InternalAddState(aState);
        }

        // Replaces any callback already set for this action instead of adding to it.
        m_StateMap[id].SetAction(aAction, aCallback);
    }

    /// <summary>
    /// Returns number of states that are added to the state machine.
    /// </summary>
    public int GetStateCount()
    {
        return m_StateMap.Count;
    }

    bool InternalAddState(Enum aState)
    {
        int id = Convert.ToInt32(aState);
        if(!m_StateMap.ContainsKey(id))
        {
            StateObject obj = new StateObject();
            m_StateMap.Add(id, obj);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks if State is added to the State Machine.
    /// </summary>
    public bool IsAdded(Enum aState)
    {
        int id = Convert.ToInt32(aState);
        return m_StateMap.ContainsKey(id);
    }

    /// <summary>
    /// Changes the current state.
    /// </summary>
    public void ChangeState(Enum aState, bool aFlushCommand = false)
    {
        // Requests for unregistered states are silently ignored; nothing changes until the next
        // update.
        if(IsAdded(aState) == true)
        {
            if (aFlushCommand == true) m_CommandQueue.Clear();
            CommandStruct cmd = new CommandStruct();
            cmd.StateCommand = EStateCommand.ChangeState;
            cmd.StateId = Convert.ToInt32(aState);
            m_CommandQueue.Enqueue(cmd);
        }
    }

    /// <summary>
    /// Override Current State
    /// </summary>
    public void OverrideState(Enum aState)
    {
        if(IsAdded(aState) == true)
        {
            // Override always discards pending commands.
            m_CommandQueue.Clear();
            CommandStruct cmd = new CommandStruct();
            cmd.StateCommand = EStateCommand.Override;
            cmd.StateId = Convert.ToInt32(aState);
            m_CommandQueue.Enqueue(cmd);
        }
    }

    /// <summary>
    /// Adds a state on the Current State stack.
    /// </summary>
    public void PushState(Enum aState, bool aFlushCommand = false)
    {
        if(IsAdded(aState) == true)
        {
            if (aFlushCommand == true) m_CommandQueue.Clear();
            CommandStruct cmd = new CommandStruct();
            cmd.StateCommand = EStateCommand.PushState;
            cmd.StateId = Convert.ToInt32(aState);
            m_CommandQueue.Enqueue(cmd);
        }
    }

    /// <summary>
    /// Pops out the top state.
    /// </summary>
    public void PopState(bool aFlushCommand = false)
    {
        if (aFlushCommand == true) m_CommandQueue.Clear();
        CommandStruct cmd = new CommandStruct();
        cmd.StateCommand = EStateCommand.PopState;
        cmd.StateId = 0;
        m_CommandQueue.Enqueue(cmd);
    }

    /// <summary>
    /// Pops the multiple states.
    /// </summary>
    public void PopStates(int aCount, bool aFlushCommand = false)
    {
        if (aFlushCommand == true) m_CommandQueue.Clear();
        CommandStruct cmd = new CommandStruct();
        cmd.StateCommand = EStateCommand.PopState;
        cmd.StateId = 0;
        // The same command is pushed aCount times; zero or a negative count queues nothing.
        for(int i = 0; i < aCount; ++i)
        {
            m_CommandQueue.Enqueue(cmd);
        }
    }

    /// <summary>
    /// Pops all the states from the Current State Stack.
    /// </summary>
    public void PopAllStates(bool aFlushCommand = false)
    {
        if (aFlushCommand == true) m_CommandQueue.Clear();
        CommandStruct cmd = new CommandStruct();
        cmd.StateCommand = EStateCommand.PopAllState;
        cmd.StateId = 0;
        m_CommandQueue.Enqueue(cmd);
    }

    /// <summary>
    /// Update Interface
    /// </summary>
    public void Update()
    {
        // Pending commands run before callbacks, so a state pushed this frame updates this frame.
        InternalUpdateCommands();
        InvokeCurrentStates(EStateAction.Update);
    }

    public void FixedUpdate()
    {
        InternalUpdateCommands();
        InvokeCurrentStates(EStateAction.FixedUpdate);
    }

    public void LateUpdate()
    {
        InternalUpdateCommands();
        InvokeCurrentStates(EStateAction.LateUpdate);
    }

    void InternalUpdateCommands()
    {
        // Callbacks may queue more commands while this loop runs; those run in the same pass.
        while (m_CommandQueue.Count > 0)
        {
            CommandStruct cmd = m_CommandQueue.Dequeue();
            switch (cmd.StateCommand)
            {
                case EStateCommand.PushState:
                    InternalPushState(cmd.StateId);
                    break;
                case EStateCommand.PopState:
                    InternalPopState();
                    break;
                case EStateCommand.PopAllState:
                    // Each pop calls OnExit on the top state and OnForward on the newly exposed
                    // one, from top down.
                    while (mCurrentStates.Count > 0)
                    {
                        InternalPopState();
                    }
                    break;
                case EStateCommand.ChangeState:
                    InternalChangeState(cmd);
                    break;
				case EStateCommand.Override:
					InternalOverride(cmd);
				break;
            }
        }
    }

    void InternalPopState()
    {
        if (mCurrentStates.Count > 0)
        {
            InvokeTopStateAction(EStateAction.OnExit);
            // Checked again because the OnExit callback may have changed the stack.
            if (mCurrentStates.Count > 0)
            {
                mCurrentStates.RemoveAt(mCurrentStates.Count - 1);
            }
            InvokeTopStateAction(EStateAction.OnForward);
        }
    }

    void InternalPushState(int aId)
    {
        // The state being covered gets OnBackward before the new one gets OnEnter.
        InvokeTopStateAction(EStateAction.OnBackward);
        mCurrentStates.Add(aId);
        InvokeTopStateAction(EStateAction.OnEnter);
    }

    void InternalChangeState(CommandStruct aCmd)
    {
        // Replaces only the top entry; states beneath it stay on the stack. On an empty stack this
        // acts as a push.
        InvokeTopStateAction(EStateAction.OnExit);
        if (mCurrentStates.Count > 0)
        {
            mCurrentStates.RemoveAt(mCurrentStates.Count - 1);
        }
        State = aCmd.StateId;
        mCurrentStates.Add(aCmd.StateId);
        InvokeTopStateAction(EStateAction.OnEnter);
    }

	void InternalOverride(CommandStruct aCmd)
	{
		// Unlike ChangeState, no OnExit or OnEnter callback is invoked.
		mCurrentStates.Clear();
		State = aCmd.StateId;
		mCurrentStates.Add(aCmd.StateId);
	}

    void InvokeCurrentStates(EStateAction aAction)
    {
        // Every stacked state is invoked, bottom first, not just the top one.
        for(int i = 0; i < mCurrentStates.Count; ++i)
        {
            m_StateMap[mCurrentStates[i]].Invoke((int)aAction);
        }
    }

    StateObject GetTopState()
    {
        if(mCurrentStates != null && mCurrentStates.Count > 0)
        {
            return m_StateMap[mCurrentStates[mCurrentStates.Count - 1]];
        }
        return null;
    }

    /// <summary>
    /// Returns the Current Top State -1 if empty;
    /// </summary>
    /// <returns></returns>
    public int GetTopCurrentState()
    {
        if(mCurrentStates.Count > 0)
        {
            return mCurrentStates[mCurrentStates.Count - 1];
        }
        return -1;
    }

    /// <summary>
    /// Checks if a state is in the stack.
    /// </summary>
    public bool ContainedInCurrent(int aState)
    {
        return mCurrentStates.Count > 0 && mCurrentStates.Contains(aState);
    }

    void InvokeTopStateAction(EStateAction aAction)
    {
        if(mCurrentStates.Count > 0)
        {
            m_StateMap[mCurrentStates[mCurrentStates.Count - 1]].Invoke((int)aAction);
        }
    }
}

/// <summary>
/// Holds the list of actions
/// </summary>
class StateObject
{
    int m_ActionCount;                  // List count of action
    Action[] m_Actions;                 // List of actions

    public StateObject()
    {
        // One slot per EStateAction value; Count must stay the last entry of that enum.
        m_ActionCount = Convert.ToInt32(EStateAction.Count);
        m_Actions = new Action[m_ActionCount];
    }

    /// <summary>
    /// Invokes the specific action
    /// </summary>
    /// <param name="aIndex">Index of the state action</param>
    public void Invoke(int aIndex)
    {
        if (m_Actions[aIndex] != null)
        {
            m_Actions[aIndex]();
        }
    }

    /// <summary>
    /// Remove Action
    /// </summary>
    public void RemoveAction(EStateAction aAction)
    {
        int index = Convert.ToInt32(aAction);
        m_Actions[index] = null;
    }

    /// <summary>
    /// Sets the Action of a state
    /// </summary>
    /// <param name="aAction">Action.</param>
    /// <param name="aCallback">Callback.</param>
    public void SetAction(EStateAction aAction, Action aCallback)
    {
        int index = Convert.ToInt32(aAction);
        m_Actions[index] = aCallback;
    }
}
