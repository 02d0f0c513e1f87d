using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A state that can hold a sub state: the labyrinth holds its main state, which holds the turn
/// states. ChangeSubState switches this state's sub state; ChangeState switches, in the state that
/// holds this one, to a sibling state. A state is a component on an object of its own below the
/// state holding it: one placed there beforehand is used, otherwise one is created. Entering calls
/// EvStateEnter, leaving calls EvStateExit (after the sub states have left) and deactivates it.
/// CallEvent hands a named event to the states that are active from here down, to their method of
/// that name, which takes an EventContext or nothing.
/// </summary>
public abstract class StateMachine : MonoBehaviour
{
	private StateMachine mParentState;
	private StateMachine mCurrentSubState;
	private bool mbActiveState;

	protected virtual void EvStateEnter()
	{
	}

	protected virtual void EvStateExit()
	{
	}

	public void ChangeState<T>() where T : StateMachine
	{
		ChangeState(typeof(T));
	}

	public void ChangeState(string stateName)
	{
		ChangeState(StateType(stateName));
	}

	public void ChangeSubState<T>() where T : StateMachine
	{
		ChangeSubState(typeof(T));
	}

	public void ChangeSubState(string stateName)
	{
		ChangeSubState(StateType(stateName));
	}

	public void CallEvent(GameObject sender, string eventName)
	{
		List<StateMachine> states = new List<StateMachine>();
		for(StateMachine state = this; state != null; state = state.mCurrentSubState)
		{
			states.Add(state);
		}

		EventContext context = new EventContext();
		context.sender = sender;
		foreach(StateMachine state in states)
		{
			// A handler may have changed the state; states left meanwhile get nothing.
			if(state != this && !state.mbActiveState)
			{
				continue;
			}
			state.InvokeEvent(eventName, context);
		}
	}

	private Type StateType(string stateName)
	{
		Type type = GetType().Assembly.GetType(stateName);
		if(type == null || !typeof(StateMachine).IsAssignableFrom(type))
		{
			throw new ArgumentException("No state named " + stateName);
		}
		return type;
	}

	private void ChangeState(Type stateType)
	{
		if(mParentState == null)
		{
			throw new InvalidOperationException(GetType().Name + " is not a sub state, so it has no state to change to " + stateType.Name);
		}
		mParentState.ChangeSubState(stateType);
	}

	private void ChangeSubState(Type stateType)
	{
		if(mCurrentSubState != null)
		{
			StateMachine previousState = mCurrentSubState;
			mCurrentSubState = null;
			previousState.ExitState();
		}

		StateMachine state = FindSubState(stateType);
		state.mParentState = this;
		state.mbActiveState = true;
		mCurrentSubState = state;
		if(state.gameObject != gameObject)
		{
			state.gameObject.SetActive(true);
		}
		state.enabled = true;
		state.EvStateEnter();
	}

	private StateMachine FindSubState(Type stateType)
	{
		foreach(StateMachine state in GetComponentsInChildren<StateMachine>(true))
		{
			if(state != this && state.GetType() == stateType && (state.mParentState == null || state.mParentState == this))
			{
				return state;
			}
		}
		GameObject stateObject = new GameObject(stateType.Name);
		stateObject.transform.parent = transform;
		return (StateMachine)stateObject.AddComponent(stateType);
	}

	private void ExitState()
	{
		if(mCurrentSubState != null)
		{
			StateMachine subState = mCurrentSubState;
			mCurrentSubState = null;
			subState.ExitState();
		}
		mbActiveState = false;
		EvStateExit();
		if(gameObject != mParentState.gameObject)
		{
			gameObject.SetActive(false);
		}
		else
		{
			enabled = false;
		}
	}

	private void InvokeEvent(string eventName, EventContext context)
	{
		for(Type type = GetType(); type != typeof(StateMachine); type = type.BaseType)
		{
			foreach(MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if(method.Name != eventName)
				{
					continue;
				}
				ParameterInfo[] parameters = method.GetParameters();
				if(parameters.Length == 0)
				{
					method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
					return;
				}
				if(parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(typeof(EventContext)))
				{
					method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, new object[] { context }, null);
					return;
				}
			}
		}
	}
}
