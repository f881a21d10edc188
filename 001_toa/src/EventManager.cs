/*
 * Keeps a global table from each EGlobalEvent to a CustomEvent holding its listeners. AddListener
 * creates the entry on first use. RemoveListener and Dispatch pass through CheckRef, which drops
 * the entry once its listener count reaches zero. The generic overloads pass delegates with zero
 * to four parameters through to the matching CustomEvent methods. Dispatch hands its params array
 * to the event unchanged; for example, EssenceTank.Upgrade sends OnUpgradeTutorial with false.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using FrimaEngine;

public class EventManager : MonoSingleton<EventManager>
{
    /// <summary>
    /// A key stays present only while it has listeners, or between an add and the next remove or
    /// dispatch check.
    /// </summary>
    private Dictionary<EGlobalEvent, CustomEvent> mEvents;
    public Dictionary<EGlobalEvent, CustomEvent> Events { get { return mEvents; } }

    public EventManager()
    {
        mEvents = new Dictionary<EGlobalEvent, CustomEvent>();
    }

    /// <summary>
    /// Called after each removal and dispatch, so an event whose last listener has gone takes no
    /// room in the table.
    /// </summary>
    private void CheckRef(EGlobalEvent aEvent)
    {
        // The key may be gone already: a listener that removes itself during Dispatch drops it.
        if (mEvents.ContainsKey(aEvent) && mEvents[aEvent].Count <= 0)
        {
            mEvents.Remove(aEvent);
        }
    }

    /// <summary>
    /// Creates the entry lazily, so AddListener never has to check whether the key exists.
    /// </summary>
    private void CheckEvent(EGlobalEvent aEvent)
    {
        if (!mEvents.ContainsKey(aEvent))
        {
            mEvents.Add(aEvent, new CustomEvent());
        }
    }

    /// <summary>
    /// Removing from an event that has no entry does nothing.
    /// </summary>
    public void RemoveListener(EGlobalEvent aEvent, Action aFunction)
    {
        if (mEvents.ContainsKey(aEvent))
        {
            mEvents[aEvent].RemoveListener(aFunction);
            CheckRef(aEvent);
        }
    }

    public void RemoveListener<T1>(EGlobalEvent aEvent, Action<T1> aFunction)
    {
        if (mEvents.ContainsKey(aEvent))
        {
            mEvents[aEvent].RemoveListener(aFunction);
            CheckRef(aEvent);
        }
    }

    public void RemoveListener<T1, T2>(EGlobalEvent aEvent, Action<T1, T2> aFunction)
    {
        if (mEvents.ContainsKey(aEvent))
        {
            mEvents[aEvent].RemoveListener(aFunction);
            CheckRef(aEvent);
        }
    }

    public void RemoveListener<T1, T2, T3>(EGlobalEvent aEvent, Action<T1, T2, T3> aFunction)
    {
        if (mEvents.ContainsKey(aEvent))
        {
            mEvents[aEvent].RemoveListener(aFunction);
            CheckRef(aEvent);
        }
    }

    public void RemoveListener<T1, T2, T3, T4>(EGlobalEvent aEvent, Action<T1, T2, T3, T4> aFunction)
    {
        if (mEvents.ContainsKey(aEvent))
        {
            mEvents[aEvent].RemoveListener(aFunction);
            CheckRef(aEvent);
        }
    }

    public void AddListener(EGlobalEvent aEvent, Action aFunction)
    {
        CheckEvent(aEvent);
        mEvents[aEvent].AddListener( aFunction );
    }

    public void AddListener<T1>(EGlobalEvent aEvent, Action<T1> aFunction)
    {
        CheckEvent(aEvent);
        mEvents[aEvent].AddListener<T1>( aFunction );
    }

    public void AddListener<T1, T2>(EGlobalEvent aEvent, Action<T1, T2> aFunction)
    {
        CheckEvent(aEvent);
        mEvents[aEvent].AddListener<T1, T2>( aFunction );
    }

    public void AddListener<T1, T2, T3>(EGlobalEvent aEvent, Action<T1, T2, T3> aFunction)
    {
        CheckEvent(aEvent);
        mEvents[aEvent].AddListener<T1, T2, T3>( aFunction );
    }

    public void AddListener<T1, T2, T3, T4>(EGlobalEvent aEvent, Action<T1, T2, T3, T4> aFunction)
    {
        CheckEvent(aEvent);
        mEvents[aEvent].AddListener<T1, T2, T3, T4>( aFunction );
    }

    /// <summary>
    /// An event with no entry is ignored, so dispatching before anyone listens is a no-op.
    /// </summary>
    public void Dispatch(EGlobalEvent aEvent, params object[] aParams)
    {
        if (mEvents.ContainsKey(aEvent))
        {
            mEvents[aEvent].Dispatch( aParams );
            CheckRef(aEvent);
        }
    }

    protected override void Init()
    {
    }
}
