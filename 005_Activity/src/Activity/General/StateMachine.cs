/*
 * A generic state machine in which the machine and its states share one context object. Start
 * builds the states and picks the first one. SetState calls Out on the old state, In on the new
 * one and then OnStateChange. Update forwards to the current state until Finished is set.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace Activity.General
{
  public class State<T>
    where T : class
  {
    protected readonly T Context;

    protected State(T context)
    {
      Context = context;
    }

    public virtual void In()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void Out()
    {
    }
  }

  public abstract class StateMachine<T>
    where T : class
  {
    public Action<State<T>> OnStateChange = (_) => { };
    protected readonly T Context;

    protected StateMachine(T context)
    {
      Context = context;
    }


    protected virtual bool LogStateChange => false;

    public State<T> CurrentState { get; private set; }
    public State<T> PreviousState { get; private set; }
    public bool Finished { get; set; }

    public void SetState(State<T> state, bool restart = false)
    {
      // PreviousState is updated before the same-state check, so a call that returns early leaves
      // PreviousState equal to CurrentState.
      if (CurrentState != null)
      {
        PreviousState = CurrentState;
      }

      // Passing restart re-enters the current state, so its Out and In run again.
      if (state == CurrentState && !restart)
      {
        return;
      }

      Assert.IsNotNull(state);

      if (LogStateChange)
      {
        Debug.Log($"{GetType().Name} - SetState: {state.GetType().Name}");
      }

      CurrentState?.Out();

      CurrentState = state;

      if (state != null)
      {
        state.In();
        OnStateChange.Invoke(state);
      }
    }

    public void Update()
    {
      if (Finished)
      {
        return;
      }

      if (CurrentState != null)
      {
        CurrentState.Update();
      }
    }

    public void Start()
    {
      CreateStates();
      SetStartState();
    }

    protected abstract void CreateStates();
    protected abstract void SetStartState();
  }
}
